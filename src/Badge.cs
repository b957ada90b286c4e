/*
 * A summary line's tile or medal image, popped in when its stat has been counted.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class Badge : MonoBehaviour {
  public Tween Show(float duration) {
    transform.localScale = Vector3.zero;
    return DOTween.Sequence()
      .Append(transform.DOScale(1, duration).SetEase(Ease.OutBack))
      .Join(GetComponent<Image>().DOFade(1, duration * 0.3f));
  }
}
