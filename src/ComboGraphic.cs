/*
 * Shows how many lines one drop cleared, pops, fades and removes itself.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ComboGraphic : MonoBehaviour {
  public Text label;

  public void Init(int lines) {
    label.text = "COMBO x" + lines;
    DOTween.Sequence()
      .Append(transform.DOScale(0, 0.3f).From().SetEase(Ease.OutBack))
      .AppendInterval(0.5f)
      .Append(GetComponent<CanvasGroup>().DOFade(0, 0.3f))
      .OnKill(() => {
        Destroy(gameObject);
      });
  }
}
