/*
 * Shows the score and timer. Score changes roll up frame by frame with a coroutine, and a punch
 * animation is guarded so it never overlaps itself.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class Scoreboard : MonoBehaviour {
  public Text scoreLabel;
  public Text timerLabel;
  private int score;
  private bool punchingScore;
  private Coroutine scoreAnim;

  void Start() {
    scoreLabel.text = "0";
  }

  public void SetScore(int newScore) {
    score = newScore;
    // Restarts the roll-up from the number currently shown, so a new score picks up from the
    // middle of a count.
    if(scoreAnim != null) StopCoroutine(scoreAnim);
    scoreAnim = StartCoroutine(ReconcileScore(int.Parse(scoreLabel.text), score));
  }

  public void SetTimer(int seconds) {
    timerLabel.text = seconds.ToString();
  }

  public void PunchScore() {
    if(!punchingScore) StartCoroutine(AnimatePunchScore());
  }

  // animate the score rollup
  private IEnumerator ReconcileScore(int oldScore, int newScore) {
    float maxDuration = 3f;
    float desiredDuration = 30f;
    // Steps by one per frame for a difference of up to 90. Above that, the step is ceil(diff/90),
    // which caps the roll at about 90 frames. For example, 450 steps by 5.
    int inc = ((newScore - oldScore) / desiredDuration > maxDuration ? Mathf.CeilToInt((newScore - oldScore) / (desiredDuration * maxDuration)) : 1);
    while(oldScore < newScore) {
      oldScore += inc;
      // The value is clamped to the latest score, so a final step that goes past it is never
      // shown.
      scoreLabel.text = Mathf.Min(score, oldScore).ToString();
      yield return null;
    }
  }

  private IEnumerator AnimatePunchScore() {
    // The flag makes PunchScore ignore calls until this punch completes.
    punchingScore = true;
    var animation = scoreLabel.transform.DOPunchScale(new Vector3(0.3f, 0.3f, 0.3f), 0.2f, 2, 1f);
    yield return animation.WaitForCompletion();
    punchingScore = false;
  }
}
