/*
 * Animates a score label counting up to a new value, plus a scale punch, and returns each DOTween
 * sequence to the caller.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ScoreCounter : MonoBehaviour {
  public Text label;
  private Sequence countAnim, punchAnim;

  void Start() {
    label.text = "0";
  }

  public Sequence SetScore(int newScore) {
    if(countAnim != null) countAnim.Kill();
    // The count lasts newScore/100 seconds, clamped between 0 and 3. For example, 150 takes 1.5
    // seconds and 500 takes 3.
    float scoreDuration = Mathf.Clamp(newScore / 100f, 0f, 3f);
    // The start value is parsed from the current label, so a new count continues from whatever is
    // on screen mid-count. OnKill clears the field when the tween finishes or is killed.
    countAnim = DOTween.Sequence().Append(DOTween.To(() => { return int.Parse(label.text); }, x => { label.text = x.ToString(); }, newScore, scoreDuration)).OnKill(() => {
      countAnim = null;
    });
    return countAnim;
  }

  public Sequence Punch() {
    // While a punch is running, its sequence is returned again instead of starting another one.
    if(punchAnim != null) return punchAnim;
    punchAnim = DOTween.Sequence()
      .Append(label.transform.DOPunchScale(new Vector3(0.3f, 0.3f, 0.3f), 0.2f, 2, 1f))
      .OnKill(() => { punchAnim = null; });
    return punchAnim;
  }

  public Vector3 GetCenter() {
    return label.transform.position;
  }
}
