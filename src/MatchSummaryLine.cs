/*
 * Animates one row of the match summary. Start hides the row, shifted to the right, and Play
 * returns a DOTween sequence that fades and slides the row in, shows the tile badge if there is
 * one, counts the score up with sound, and pops the medal for ranked results.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;
using UnityEngine.UI;

public class MatchSummaryLine : MonoBehaviour
{
  public CanvasGroup wrapper;
  public RectTransform line;
  public Image coin;
  public Text label;
  public Image block;
  public Text score;
  public Sprite goldMedal, silverMedal, bronzeMedal;

  private float animDelay;
  private App app;

  void Awake() {
    app = FindObjectOfType<App>();
  }

  void Start() {
    animDelay = Random.value - 0.5f;
    wrapper.alpha = 0;
    line.localPosition = new Vector2(50, 0);
    score.text = "";
  }

  public Sequence Play(string txt, int scoreVal, MatchResults.Rank rank, Cube.Type? tile = null) {
    Sequence anim = DOTween.Sequence();
    label.text = txt.ToUpper();
    score.text = "0";
    // Daily gives bronze and Weekly gives silver. Every other rank gets the gold sprite, but an
    // Unranked row never shows the medal badge.
    coin.sprite = (rank == MatchResults.Rank.Daily ? bronzeMedal : (rank == MatchResults.Rank.Weekly ? silverMedal : goldMedal));
    if(tile != null) {
      block.sprite = app?.GetCube((Cube.Type)tile).Image();
    }

    anim.Append(wrapper.DOFade(1, 0.2f));
    anim.Join(line.DOLocalMove(Vector3.zero, 0.2f));

    if(scoreVal > 0) {
      // The count lasts score/30 seconds, capped at 0.6. For example, 9 takes 0.3 seconds and 30
      // or more takes 0.6.
      float duration = Mathf.Min(0.6f, scoreVal / 30f);
      if(tile != null) anim.Append(block.GetComponent<Badge>().Show(0.7f));
      anim.AppendCallback(() => app?.Sfx.PlayCounting());
      anim.Append(DOTween.To(() => { return 0; }, x => { score.text = x.ToString(); }, scoreVal, duration).SetEase(Ease.Linear));
      anim.AppendCallback(() => {
        app?.Sfx.StopCounting();
        app?.Sfx.PlayBlockExplode();
        if(rank != MatchResults.Rank.Unranked) app?.Sfx.PlayMedalPop();
      });
      if(rank != MatchResults.Rank.Unranked) anim.Append(coin.GetComponent<Badge>().Show(1f));
    } else {
      // A zero or negative score skips the count and medal, leaving "0" with a short pause.
      anim.AppendInterval(0.1f);
    }

    return anim;
  }
}
