/*
 * One of the end screen's daily, weekly and all-time record boards.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class EndScreenHighScore : MonoBehaviour {
  public Text label;

  public void Init(int score) {
    label.text = score.ToString();
  }

  // bursts the board and shows the record that the new score sets
  public Tween Explode(int newScore, float duration) {
    return DOTween.Sequence()
      .Append(transform.DOScale(1.4f, duration * 0.5f))
      .AppendCallback(() => {
        label.text = newScore.ToString();
      })
      .Append(transform.DOScale(1f, duration * 0.5f).SetEase(Ease.OutBounce));
  }
}
