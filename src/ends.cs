/*
 * Turns a finished round's tallies into ranked results. MatchStats accumulates counts as shapes
 * are dropped and powers used. Finish then hands them to a new MatchResults, whose Load compares
 * each stat with the stored daily, weekly and all-time bests in PlayerPrefs and overwrites any it
 * beats. Each record is stored as a pair of entries, a period key and a value, so a daily or
 * weekly best counts only while its key still matches the current date.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using DG.Tweening;

public class MatchResults {
	public enum Rank {
		Unranked = 0,
		Daily = 1,
		Weekly = 2,
		AllTime = 3
	}

	/// <summary>
	/// Pairs a stat's value with the best board it reached; meta carries extra data, which Load
	/// fills only for bestPlay, under "tile".
	/// </summary>
	public class Item {
		public int value;
		public Rank rank;
		public Dictionary<string, object> meta = new Dictionary<string, object>();
	}

	public Item score;
	public int currentHighScore;
	public int currentWeeklyHighScore;
	public int currentDailyHighScore;

	public Item shapesPlayed;
	public Item linesCleared;
	public Item comboCount;
	public Item bestPlay;
	public Item wildTileScore;

	public Cube.Type wildTile;
	public Cube.Type mostValuableTile;
	public int mostValuableTileScore;

	public void Load(MatchStats stats) {
		var dayKey = System.DateTime.Now.ToShortDateString();
		// DayOfWeek counts from Sunday as 0, so stepping back that many days gives the week's
		// Sunday; on a Wednesday (3) the key is the date three days earlier.
		var weekKey = System.DateTime.Now.AddDays((int)System.DateTime.Now.DayOfWeek * -1).ToShortDateString();

		// Keys:
		// * Changes daily and weekly

		currentHighScore = LoadHighScore("Score", "*", "*", 0);
		// The current bests are read before any LoadSaveRank call below, because ranking the score
		// overwrites them and they would then equal this round's score.
		currentWeeklyHighScore = LoadHighScore("Score", "week", weekKey, 0);
		currentDailyHighScore = LoadHighScore("Score", "day", dayKey, 0);

		score = new Item() {
			value = stats.score,
			rank = LoadSaveRank("Score", stats.score, dayKey, weekKey)
		};

		shapesPlayed = new Item() {
			value = stats.drops.Count,
			rank = LoadSaveRank("ShapesPlayed", stats.drops.Count, dayKey, weekKey)
		};
		linesCleared = new Item() {
			value = stats.linesFilled,
			rank = LoadSaveRank("LinesFilled", stats.linesFilled, dayKey, weekKey)
		};
		comboCount = new Item() {
			value = stats.comboCount,
			rank = LoadSaveRank("ComboCount", stats.comboCount, dayKey, weekKey)
		};
		bestPlay = new Item() {
			value = stats.bestPlay.score,
			rank = LoadSaveRank("BestPlay", stats.bestPlay.score, dayKey, weekKey)
		};
		
		// The best drop's tile type is kept in meta under "tile", which the end screen casts back
		// to a tile type.
		bestPlay.meta.Add("tile", stats.bestPlay.value);

		wildTileScore = new Item() {
			value = stats.tileScores[Cube.Type.Wild],
			rank = LoadSaveRank("WildTileScore", stats.tileScores[Cube.Type.Wild], dayKey, weekKey)
		};

		mostValuableTile = stats.mostValuableTile;
		mostValuableTileScore = stats.tileScores[mostValuableTile];
	}

	/// <summary>
	/// Returns the stored value only when the saved key for this name and period equals the given
	/// key; a stale day or week key, or no entry, yields defaultValue, so old periods reset without
	/// being cleared.
	/// </summary>
	private int LoadHighScore(string name, string period, string key, int defaultValue) {
		if(PlayerPrefs.GetString("HSK:" + name + ":" + period, "") == key) {
			return PlayerPrefs.GetInt("HSV:" + name + ":" + period, defaultValue);
		}

		return defaultValue;
	}

	private void SaveHighScore(string name, string period, string key, int value) {
		PlayerPrefs.SetString("HSK:" + name + ":" + period, key);
		PlayerPrefs.SetInt("HSV:" + name + ":" + period, value);
	}

	/// <summary>
	/// Tests day, week and all-time in that order, saving every record beaten and letting each
	/// later success overwrite the rank. With value 500 against bests of 600, 400 and 900, only the
	/// week record is saved and Weekly is returned. A value of 0 or less never ranks, since a
	/// missing record reads as 0.
	/// </summary>
	private Rank LoadSaveRank(string name, int value, string dailyKey, string weeklyKey) {
		Rank r = Rank.Unranked;

		if(value > LoadHighScore(name, "day", dailyKey, 0)) {
			r = Rank.Daily;
			SaveHighScore(name, "day", dailyKey, value);
		}

		if(value > LoadHighScore(name, "week", weeklyKey, 0)) {
			r = Rank.Weekly;
			SaveHighScore(name, "week", weeklyKey, value);
		}

		if(value > LoadHighScore(name, "*", "*", 0)) {
			r = Rank.AllTime;
			SaveHighScore(name, "*", "*", value);
		}

		return r;
	}
}

public class MatchStats {
	public struct PowerUse {
		public Power.Type power;
		public int level;
	}

	public class TileDrop {
		public Cube.Type value;
		public int score;
		public int level;
		public int lines;
	}

	public MatchResults results;
	public float startTime;
	public int score;
	public int level;
	public int shapePoints;
	public int comboCount;
	public int comboPoints;
	public int linesFilled;
	public int maxWildScore;
	public int timeRemaining; // for sprint mode

	public Dictionary<int, int> wildTiles = new Dictionary<int, int>();
	public Dictionary<Cube.Type, int> tileScores = new Dictionary<Cube.Type, int>();
	public Cube.Type mostValuableTile;

	public List<int> boardClears = new List<int>();
	public List<PowerUse> powersUsed = new List<PowerUse>();
	public List<TileDrop> drops = new List<TileDrop>();
	public TileDrop bestPlay = new TileDrop();

	public MatchStats() {
		// Every tile type starts at zero, so the lookups in DropShape and MatchResults.Load always
		// find a key.
		foreach (Cube.Type type in System.Enum.GetValues(typeof(Cube.Type))) {
			tileScores.Add(type, 0);
		}
	}

	public void StartMatch() {
		startTime = Time.unscaledTime;
	}

	public void NextLevel() {
		level++;
	}

	public void ClearBoard() {
		boardClears.Add(level);
	}

	/// <summary>
	/// The drop's score is shape plus combo points, and it feeds the per-tile totals and the best
	/// play. comboPoints grows only for non-wild tiles, and comboCount rises only when a drop fills
	/// two or more lines.
	/// </summary>
	public void DropShape(ShapeDefinition shape, int linesFilledByShape, int shapeScore, int comboScore) {
		var theScore = shapeScore + comboScore;
		var drop = new TileDrop() { value = shape.value, score = theScore, level = level, lines = linesFilledByShape };
		drops.Add(drop);

		shapePoints += shapeScore;

		linesFilled += linesFilledByShape;
		if(linesFilledByShape > 1) {
			comboCount++;
		}

		// Record how useful this particular place was helpful
		tileScores[shape.value] += theScore;
		if(tileScores[shape.value] > tileScores[mostValuableTile]) {
			mostValuableTile = shape.value;
		}

		if(shape.value == Cube.Type.Wild) {
			wildTiles.Add(level, theScore);
			maxWildScore = Mathf.Max(maxWildScore, theScore);
		}else {
			comboPoints += comboScore;
		}

		// Strict comparison keeps the earlier drop on a tie.
		if(bestPlay.score < drop.score) {
			bestPlay = drop;
		}
	}

	public void UsePower(Power.Type power) {
		powersUsed.Add(new PowerUse() {
			level = level,
			power = power
		});
	}

	public void Finish(int finalScore) {
		score = finalScore;

		results = new MatchResults();
		results.Load(this);
	}
}
