/*
 * A message panel of the tutorial: hidden at first, it fades in on Show and out on Hide.
 */
using UnityEngine;
using DG.Tweening;

public class TutorialMessage : MonoBehaviour {
  private CanvasGroup group;

  void Awake() {
    group = GetComponent<CanvasGroup>();
    group.alpha = 0;
  }

  public void Show() {
    group.DOFade(1, 0.3f);
  }

  public void Hide() {
    group.DOFade(0, 0.3f);
  }
}
