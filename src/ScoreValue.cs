/*
 * Shows a non-negative integer as a row of digit images, rebuilding the children on each call.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;

public class ScoreValue : MonoBehaviour {
  public GameObject numPrefab;
  public Sprite[] numberImgs;

  public void SetValue(int score) {
    foreach (Transform child in transform) {
      Destroy(child.gameObject);
    }
    var numbers = new List<GameObject>();
    // Digits come out least significant first and are then reversed. For example, 305 gives 5, 0,
    // 3, which becomes 3, 0, 5. A zero or negative score gives a single 0.
    for (; score > 0; score /= 10) {
      numbers.Add(NewNumber(score % 10));
    }
    if (numbers.Count == 0) numbers.Add(NewNumber(0));
    numbers.Reverse();
    foreach (var number in numbers) {
      // SetParent keeps the world transform, so the scale is reset to one afterwards.
      number.transform.SetParent(transform);
      number.transform.localScale = Vector3.one;
    }
  }

  private GameObject NewNumber(int n) {
    GameObject g = Instantiate(numPrefab);
    // numberImgs is indexed by digit, so it needs entries 0 through 9.
    g.GetComponent<Image>().sprite = numberImgs[n];
    return g;
  }
}
