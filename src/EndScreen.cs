/*
 * Shows the round's results. It reads MatchResults from the App's match stats, or builds preset
 * sample results when no App is found. It then plays one DOTween sequence that counts the score
 * up, bursts each high-score board the score beats and plays the six summary lines in turn. A
 * pointer press while that sequence runs completes it at once and silences its sounds, and
 * OnSubmitScore does the same before submitting.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using DG.Tweening;

public class EndScreen : MonoBehaviour, IPointerDownHandler {
	// Top section
	App app;
	MatchResults match;

	Sequence scoreanim;

	public Text scoreLabel;

	// Middle section
	public MatchSummaryLine[] lines;

	// Bottom section
	public EndScreenHighScore dailyHighScore;
	public EndScreenHighScore weeklyHighScore;
	public EndScreenHighScore alltimeHighScore;

	void Awake() {
		app = FindObjectOfType<App>();
	}
	
	void Start() {
		// Resetting the time scale lets the tweens, which follow scaled time by default, run at
		// normal speed.
		Time.timeScale = 1;

		if(app != null) {
			match = app.matchStats.results;
			Debug.Log(JsonUtility.ToJson(match));
		}else{
			match = new MatchResults() {
				score = new MatchResults.Item() {
					value = 17560,
					rank = MatchResults.Rank.AllTime
				},
				currentHighScore = 1000,
				currentWeeklyHighScore = 700,
				currentDailyHighScore = 500,

				shapesPlayed = new MatchResults.Item() {
					value = 34,
					rank = MatchResults.Rank.Daily
				},
				linesCleared = new MatchResults.Item() {
					value = 18,
					rank = MatchResults.Rank.Weekly
				},
				comboCount = new MatchResults.Item() {
					value = 2,
					rank = MatchResults.Rank.AllTime
				},
				bestPlay = new MatchResults.Item() {
					value = 5400,
					rank = MatchResults.Rank.Unranked,
					meta = new Dictionary<string, object>() {
						{"tile", Cube.Type.Wild}
					}
				},
				wildTileScore = new MatchResults.Item() {
					value = 1550,
					rank = MatchResults.Rank.Daily
				},

				mostValuableTile = Cube.Type.Wild,
				mostValuableTileScore = 3928
			};
		}

		StartCoroutine(AnimateEndScreen());
	}
	
	IEnumerator AnimateEndScreen() {
		scoreanim = DOTween.Sequence();
		
		scoreLabel.text = "0";
		dailyHighScore.Init(match.currentDailyHighScore);
		weeklyHighScore.Init(match.currentWeeklyHighScore);
		alltimeHighScore.Init(match.currentHighScore);

		float time;
		// Larger scores get longer count-ups: 12000 takes 1.5 s, while at 5000 or below the time
		// is score/750 capped at 0.5 s, so 300 takes 0.4 s and 3000 takes 0.5 s.
		if(match.score.value > 15000) { time = 2f; }
		else if(match.score.value > 10000) { time = 1.5f; }
		else if(match.score.value > 5000) { time = 1f; }
		else { time = Mathf.Min(0.5f, match.score.value / 750f); }

		app?.Sfx.PlayCounting();

		scoreanim.Append(DOTween.To(() => 0, x => scoreLabel.text = x.ToString(), match.score.value, time));
		// Runs once the count-up ends, stopping its counting sound and sounding the score's rank.
		scoreanim.AppendCallback(() => {
			app?.Sfx.StopCounting();

			PlayFinishStat(match.score.rank);
		});

		// Handle new high score possibilities
		if(match.score.value > match.currentDailyHighScore) {
			// The current bests were read before this round was saved, so these tests compare with
			// the previous records; each board beaten adds a 0.3 s burst, one after another.
			scoreanim.Append(dailyHighScore.Explode(match.score.value, 0.3f));
		}

		if(match.score.value > match.currentWeeklyHighScore) {
			scoreanim.Append(weeklyHighScore.Explode(match.score.value, 0.3f));
		}

		if(match.score.value > match.currentHighScore) {
			scoreanim.Append(alltimeHighScore.Explode(match.score.value, 0.3f));
		}

		scoreanim.AppendInterval(0.2f);

		scoreanim.Append(lines[0].Play("Shapes Played", match.shapesPlayed.value, match.shapesPlayed.rank, null));
		scoreanim.AppendInterval(0.2f);
		
		scoreanim.Append(lines[1].Play("Lines Cleared", match.linesCleared.value, match.linesCleared.rank, null));
		scoreanim.AppendInterval(0.2f);

		scoreanim.Append(lines[2].Play("Combos Scored", match.comboCount.value, match.comboCount.rank, null));
		scoreanim.AppendInterval(0.2f);

		// meta["tile"] holds a tile type both when set by Load and in the sample results, so the
		// cast matches either source.
		scoreanim.Append(lines[3].Play("Best Play", match.bestPlay.value, match.bestPlay.rank, (Cube.Type)match.bestPlay.meta["tile"]));
		scoreanim.AppendInterval(0.2f);

		scoreanim.Append(lines[4].Play("Wild Tile Score", match.wildTileScore.value, match.wildTileScore.rank, Cube.Type.Wild));
		scoreanim.AppendInterval(0.2f);

		scoreanim.Append(lines[5].Play("Most Productive Tile", match.mostValuableTileScore, MatchResults.Rank.Unranked, match.mostValuableTile));

		scoreanim.AppendCallback(() => app?.Sfx.PlaySetup());

		yield return scoreanim.WaitForCompletion();
	}

	public void OnSubmitScore() {
		OnPointerDown(null);
		FindObjectOfType<App>().SubmitScore();
	}

	public void PlayFinishStat(MatchResults.Rank rank) {
		// 1 = normal, 2 = combo, 3= jackpot
		var count = 1;
		// Unranked keeps the default count of 1, the same sound as Daily.
		switch (rank) {
			case MatchResults.Rank.AllTime:
				count = 3;
				break;
			case MatchResults.Rank.Weekly:
				count = 2;
				break;
			case MatchResults.Rank.Daily:
				count = 1;
				break;
		}

		app?.Sfx.PlayLineComplete(count);
	}

	public void OnPointerDown(PointerEventData eventData) {
		if(scoreanim.IsPlaying()) {
			// Kill(true) completes the sequence before killing it, so the label and lines jump to
			// their final values and the pending callbacks fire; the sounds those callbacks start
			// are then stopped.
			scoreanim.Kill(true);
			
			app?.Sfx.StopCounting();
			app?.Sfx.StopSounds();
		}
	}
}
