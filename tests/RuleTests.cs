/*
 * Checks one game rule per test: fitting, scoring of clears and tutorial drops, ranking against
 * saved day, week and all-time bests, MatchStats tallies, rotation, stuck boards, wild tiles, the
 * clock and power charges. Some tests build MatchStats directly without playing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using T = Cube.Type;
using Rank = MatchResults.Rank;

public class RuleTests : GameTest {
  [Fact]
  public void ShapesFitUpToTheEdgesAndNotPast() {
    Do("play");
    ShapeDefinition l = S(T.Cherry, 0, 0, 1, 0, 0, 1, 0, 2);
    Stage(l, l, l);
    Fill(7, 7);
    // At 7, 5 the arm reaches x = 8, at 6, 6 the column reaches y = 8, and the last two start off
    // the board, so each drag is refused.
    foreach(var (x, y) in new[] { (7, 5), (6, 6), (-1, 0), (0, -1) }) {
      Assert.False(Board.WillShapeFitAtPosition(l, x, y));
      Do($"drag 0 {x} {y}");
    }
    Assert.Equal(new[] { (7, 7) }, Filled());
    Assert.True(Board.WillShapeFitAtPosition(l, 6, 5));
    Do("drag 0 6 5");
    Assert.Null(Staging.GetShape(0));
    Assert.Equal(5, Filled().Count);
    Assert.False(Board.WillShapeFitAtPosition(l, 6, 5));
  }

  [Fact]
  public void ClearsScoreWhatTheGhostPreviewed() {
    Do("play");
    Fill(Cells((x, y) => y == 0 && x < 6 || y > 4 && x > 0));
    Stage(S(T.Grapes, 0, 0, 1, 0, 1, 1), S(T.Clover, 0, 0, 0, 1, 0, 2), One());
    string held = Do("drag 0 6 0");
    // Row 0 ends at x = 5, so the grapes complete it: 3 cells at 20 plus 200 for the line make
    // 260.
    Assert.Equal(3 * 20 + 200, GM.GetScore());
    Assert.Equal(GM.GetScore(), Preview(held));
    held = Do("drag 1 0 5");
    // Rows 5-7 start at x = 1, so the clover column completes all three: 3 × 30, then 300, 600 and
    // 900 for the lines, 1890 above the earlier 260.
    Assert.Equal(3 * 30 + 300 * (1 + 2 + 3), GM.GetScore() - 260);
    Assert.Equal(GM.GetScore() - 260, Preview(held));
    Assert.Equal(new[] { (7, 1) }, Filled());
    ScoreValue zero = UnityEngine.Object.Instantiate(App.scoreLabelPrefab).GetComponent<ScoreValue>();
    zero.SetValue(0);
    Assert.Single(zero.transform.Cast<Transform>());
  }

  [Fact]
  public void TutorialTakesEachShapeOnlyOnItsLandingZone() {
    Do("tutorial");
    Do("continue");
    // Drops off the lesson's landing zone are refused and only 1, 1 takes the first shape; slot 2
    // keeps its index after slot 0 empties.
    Do("drag 0 4 1");
    Do("drag 0 2 1");
    Assert.Empty(Filled());
    Do("drag 0 1 1");
    Assert.Equal(4 * 30, GM.GetScore());
    Assert.DoesNotContain(Board.GetBlocks(true), b => b.block.state == Block.State.Hilite);
    Do("drag 2 5 1");
    Assert.Equal(4, Filled().Count);
    Do("drag 2 6 1");
    Assert.Equal(4 * 30 + 3 * 50, GM.GetScore());
  }

  /// <summary>
  /// Each period's best is a key (today's date, its week's Sunday, or *) and a value.
  /// </summary>
  static void Best(string period, string key, int value) {
    PlayerPrefs.SetString("HSK:Score:" + period, key);
    PlayerPrefs.SetInt("HSV:Score:" + period, value);
  }

  static MatchResults Finish(int score) {
    MatchStats stats = new MatchStats();
    stats.Finish(score);
    return stats.results;
  }

  [Fact]
  public void ResultsRankAgainstTheDaysTheWeeksAndAllTimeBests() {
    // DayOfWeek is 0 on Sunday, so stepping back that many days lands on this week's Sunday.
    DateTime now = DateTime.Now, sunday = now.AddDays(-(int)now.DayOfWeek);
    Best("day", now.ToShortDateString(), 300);
    Best("week", sunday.ToShortDateString(), 600);
    Best("*", "*", 900);
    // 400 beats only the day's 300; the highs reported are those from before this match.
    MatchResults r = Finish(400);
    Assert.Equal((Rank.Daily, 300, 600, 900), (r.score.rank, r.currentDailyHighScore, r.currentWeeklyHighScore, r.currentHighScore));
    Assert.Equal(Rank.Weekly, Finish(700).score.rank);
    r = Finish(1000);
    // After 400 and then 700, the day and week bests are both 700, and 1000 beats all three.
    Assert.Equal((Rank.AllTime, 700, 700, 900), (r.score.rank, r.currentDailyHighScore, r.currentWeeklyHighScore, r.currentHighScore));
    // Bests under an older day or week key count as 0, so 20 ranks weekly, the widest period it
    // beats, and becomes the day's best.
    Best("day", now.AddDays(-1).ToShortDateString(), 5000);
    Best("week", sunday.AddDays(-7).ToShortDateString(), 5000);
    r = Finish(20);
    Assert.Equal((Rank.Weekly, 0, 0), (r.score.rank, r.currentDailyHighScore, r.currentWeeklyHighScore));
    Assert.Equal(20, PlayerPrefs.GetInt("HSV:Score:day"));
    Assert.Equal(Rank.Unranked, r.comboCount.rank);
    Assert.Equal("", PlayerPrefs.GetString("HSK:ComboCount:day"));
    Assert.Equal(Rank.Unranked, Finish(0).score.rank);
  }

  [Fact]
  public void StatsCountCombosKeepTheEarlierBestPlayAndFindTheMostValuableTile() {
    MatchStats stats = new MatchStats();
    // The second number counts lines, and the third and fourth add up to the drop's score: 110,
    // 620, 620, then 610.
    stats.DropShape(One(T.Cherry), 1, 10, 100);
    stats.DropShape(One(T.Grapes), 2, 20, 600);
    stats.DropShape(One(T.Clover), 0, 620, 0);
    Assert.Equal((1, 3), (stats.comboCount, stats.linesFilled));
    // Only the 2-line drop is a combo so far, and the clover's tie at 620 does not displace the
    // earlier grapes.
    Assert.Equal((T.Grapes, 620), (stats.bestPlay.value, stats.bestPlay.score));
    stats.DropShape(One(T.Cherry), 3, 10, 600);
    Assert.Equal(2, stats.comboCount);
    // Cherry drops total 110 + 610 = 720, above the 620 of grapes or clover, though no single
    // cherry play is best.
    Assert.Equal(T.Cherry, stats.mostValuableTile);
    Assert.Equal(T.Grapes, stats.bestPlay.value);
  }

  [Fact]
  public void ShapesMeasureTheirCellsAndRotate() {
    ShapeDefinition l = S(T.Cherry, 0, 0, 1, 0, 2, 0, 2, 1), square = Square(T.Grapes, 2);
    Assert.Equal((3, 2), (l.width, l.height));
    Assert.Same(square, ShapeDefinition.Rotate(square));
    ShapeDefinition r = ShapeDefinition.Rotate(l);
    Assert.Equal((2, 3, T.Cherry), (r.width, r.height, r.value));
    // Each (x, y) maps to (y, width − 1 − x) in cell order, so (2, 1) becomes (1, 0).
    Assert.Equal(new[] { (0, 2), (0, 1), (0, 0), (1, 0) }, r.blocks.Select(b => (b.x, b.y)));
    for(int i = 0; i < 3; i++) r = ShapeDefinition.Rotate(r);
    Assert.Equal(l.blocks.Select(b => (b.x, b.y)), r.blocks.Select(b => (b.x, b.y)));
  }

  [Theory]
  [InlineData(1, "1")]
  [InlineData(-1, "∞")]
  public void AStuckBoardWigglesThePowerThatHelpsAndEndsWhenNoneCan(int rotates, string label) {
    App.MatchParams.powers = new List<(Power.Type, int)> { (Power.Type.Sevens, 1), (Power.Type.Rotate, rotates) };
    Do("play");
    // Even columns are filled up to y = 6 and odd ones only at y = 7, so the bar fits only when
    // turned upright into an odd column.
    Fill(Cells((x, y) => x % 2 == 0 ? y < 7 : y == 7));
    ShapeDefinition bar = S(T.Cherry, 0, 0, 1, 0, 2, 0);
    Stage(bar, bar, bar);
    Assert.Contains($"Sevens 1; Rotate {label} (wiggling);", Do("wait 0.1"));
    Assert.Equal(GameManager.State.Playing, GM.Status);
    Assert.DoesNotContain("wiggling", Do("power Rotate"));
    Stage(Square(T.Cherry, 2), One(T.Grapes), One(T.Grapes));
    // No 2×2 gap exists and rotating the square changes nothing, so placing the second single ends
    // the match even with Rotate unlimited.
    Do("drag 1 1 0");
    Assert.Equal(GameManager.State.Playing, GM.Status);
    Do("drag 2 3 0");
    Assert.Equal(GameManager.State.Ended, GM.Status);
    Do("wait 2");
    Assert.Equal("End", Engine.SceneName);
  }

  [Fact]
  public void WildTilesOfSuccessiveBatchesBothCount() {
    var p = App.MatchParams;
    (p.wildTileLevelMin, p.wildTileChanceMin, p.wildTileChanceMax) = (1, 1, 1);
    Do("play");
    Stage(One(), One(), Wild());
    Do("drag 0 0 0");
    Do("drag 1 7 7");
    Do("drag 2 3 3");
    // The refill after the three drops brings a second wild; each batch's wild is kept under its
    // own key at 500.
    Do($"drag {Staging.GetShapes().FindIndex(s => s.def.value == T.Wild)} 5 5");
    Assert.Equal(new Dictionary<int, int> { { 1, 500 }, { 2, 500 } }, App.matchStats.wildTiles);
  }

  [Fact]
  public void ClockPausesOnlyWhileRunningAndStopsAtZero() {
    App.MatchParams.matchTime = 3;
    Do("play");
    GameClock clock = Find<GameClock>();
    clock.Resume();
    Assert.Equal(GameClock.State.Running, clock.Status);
    clock.Pause();
    float left = clock.TimeRemaining();
    // While paused the time scale is 0, and a second of engine time leaves the clock as it was.
    Engine.Run(1);
    Assert.Equal((GameClock.State.Paused, 0f, left), (clock.Status, Time.timeScale, clock.TimeRemaining()));
    clock.Resume();
    Engine.Run(left - 0.1f);
    Assert.Equal(GameClock.State.Running, clock.Status);
    Engine.Run(0.2f);
    Assert.Equal((GameClock.State.Stopped, 0f, "0:00"), (clock.Status, clock.TimeRemaining(), clock.timerLabel.text));
    clock.Pause();
    Assert.Equal((GameClock.State.Stopped, 1f), (clock.Status, Time.timeScale));
  }

  [Theory]
  [InlineData(1, 1, 1, "W---")]
  [InlineData(-1, 0, 1, "-W-W")]
  [InlineData(-1, 0, 0, "----")]
  public void WildTilesFollowTheirChanceAndLimit(int limit, float min, float max, string expected) {
    // One letter per batch, the opening one then one per Skip: limit 1 allows a single wild, limit
    // -1 with chance 0 to 1 gives one every second batch, and a maximum of 0 gives none.
    var p = App.MatchParams;
    p.powers = new List<(Power.Type, int)> { (Power.Type.Skip, -1) };
    (p.wildTileLevelMin, p.wildTileLimit, p.wildTileChanceMin, p.wildTileChanceMax, p.wildTileChanceIncrement) = (1, limit, min, max, 1);
    Do("play");
    string seen = HasWild() ? "W" : "-";
    for(int i = 1; i < expected.Length; i++) {
      Do("power Skip");
      seen += HasWild() ? "W" : "-";
    }
    Assert.Equal(expected, seen);
  }

  [Fact]
  public void ChargeLabelsShowInfinityCountsAndNothingWhenSpent() {
    App.MatchParams.powers = new List<(Power.Type, int)> { (Power.Type.Ones, -1), (Power.Type.Skip, 1) };
    Do("play");
    // -1 charges show as ∞ and never run out, while a spent power's label is empty.
    Assert.Equal(("∞", "1"), (Button(Power.Type.Ones).counterLabel.text, Button(Power.Type.Skip).counterLabel.text));
    Do("power Ones");
    Do("power Skip");
    Assert.Equal(("∞", ""), (Button(Power.Type.Ones).counterLabel.text, Button(Power.Type.Skip).counterLabel.text));
    // charges given back turn the button on again
    PowerButton skip = Button(Power.Type.Skip);
    skip.SetCharges(1);
    Do("wait 0.5");
    Assert.Equal((1f, 1f, 0f), (skip.background.color.a, skip.counterLabel.color.a, skip.backgroundDisabled.color.a));
  }
}
