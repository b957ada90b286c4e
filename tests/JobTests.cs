/*
 * Plays whole matches through Player.Do text commands and checks the scenes, clock, scores, sounds
 * and saved records that follow. A drag names a staged slot and a board cell, and its returned
 * text still shows the ghost and its score preview. Some tests change App.MatchParams before play,
 * so the match opens with another time limit, other powers or other wild-tile odds.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using T = Cube.Type;

public class JobTests : GameTest {
  [Fact]
  public void StartAnimatesHomeIn() {
    HomeScreen home = Find<HomeScreen>();
    Assert.Equal("Home", Engine.SceneName);
    // Before any frame runs the jewels are still faded and the logo is not at full size; two
    // seconds settle every intro animation.
    Assert.True(home.jewels.color.a < 1 && home.logo.transform.localScale.x != 1);
    Do("wait 2");
    Assert.Equal(1, home.logo.transform.localScale.x, 3);
    Assert.Equal(1, home.jewels.transform.localScale.x, 3);
    Assert.Equal(1, home.logo.color.a, 3);
    Assert.Equal(-200, home.PlayButton.GetComponent<RectTransform>().anchoredPosition.y, 3);
    Assert.Equal(0, home.OtherGamesBar.GetComponent<RectTransform>().anchoredPosition.y, 3);
  }

  [Fact]
  public void PlayStartsAMatch() {
    string screen = Do("play");
    GameClock clock = Find<GameClock>();
    Assert.Equal("Game", Engine.SceneName);
    Assert.All(Board.GetBlocks(true), b => Assert.Equal(1, b.block.transform.localScale.x, 3));
    Assert.Contains("powers: Sevens 1; Ones 2; Skip 2; Rotate 3;", screen);
    Assert.Equal(3, Staging.GetShapes().Count);
    Assert.Equal(GameManager.State.Playing, GM.Status);
    float left = clock.TimeRemaining();
    Assert.Contains("Timer: 2:00", screen);
    Do("wait 2");
    Assert.Equal(left - 2, clock.TimeRemaining(), 2);
  }

  [Fact]
  public void DragPlacesAndClearsARowAndAColumnTogether() {
    Do("play");
    // Row 0 is filled from x = 2 and column 0 from y = 2, so the L at 0, 0 adds (0,0), (1,0) and
    // (0,1) and completes both lines; (0,0) lies on both, so the board empties.
    Fill(Cells((x, y) => y == 0 && x > 1 || x == 0 && y > 1));
    Stage(S(T.Cards, 0, 0, 1, 0, 0, 1), Square(T.Grapes, 2), One());
    var before = Filled();
    // The square at 0, 1 would cover the filled (0, 2), so it is refused and goes back to its slot
    // at scale 0.5.
    Do("drag 1 0 1");
    Assert.Equal(before, Filled());
    Assert.Equal(Vector3.zero, Staging.GetShape(1).transform.localPosition);
    Assert.Equal(0.5f, Staging.GetShape(1).transform.localScale.x);
    string held = Do("drag 0 0 0");
    Assert.Contains("1 o.......\n0 oo******\n", held);
    Assert.Equal(1650, Preview(held));
    // Three Cards cells at 50, then 500 and 1000 for the first and second line: 150 + 1500 = 1650,
    // as previewed.
    Assert.Equal(3 * 50 + 500 + 1000, GM.GetScore());
    Assert.Empty(Filled());
    Assert.Null(Staging.GetShape(0));
    Assert.Contains("ComboLabel: COMBO x2", held);
    Assert.Contains("♪ lineCombo", Out.ToString());
  }

  [Fact]
  public void PlacingAllThreeStagesThreeNewWithAWildTileFromItsLevel() {
    // Chance 1 but level minimum 2: the opening batch has no wild, while the batch dealt after all
    // three are placed does.
    var p = App.MatchParams;
    (p.wildTileLevelMin, p.wildTileChanceMin, p.wildTileChanceMax) = (2, 1, 1);
    Do("play");
    Assert.False(HasWild());
    Stage(One(), One(), One());
    Do("drag 0 0 0");
    Do("drag 1 2 0");
    Assert.Single(Staging.GetShapes());
    Do("drag 2 4 0");
    Assert.Equal(3, Staging.GetShapes().Count);
    Assert.True(HasWild());
  }

  [Fact]
  public void WildTileClearsItsRowAndColumn() {
    Do("play");
    Fill(0, 3, 1, 3, 6, 3, 4, 0, 4, 7, 7, 7);
    Stage(Wild(), One(), One());
    Do("drag 0 0 3");
    Assert.Empty(App.matchStats.drops);
    // The wild at 4, 3 clears its row and column though neither is full: 500 plus 50 for each of
    // the 5 other filled cells.
    string held = Do("drag 0 4 3");
    Assert.Single(App.matchStats.drops);
    Assert.Equal(750, Preview(held));
    Assert.Equal(500 + 5 * 50, GM.GetScore());
    Assert.Equal(new[] { (7, 7) }, Filled());
    Assert.Equal(T.Blank, Board.GetBlock(0, 3).type);
    Assert.Contains("♪ dropWildTile", Out.ToString());
  }

  [Fact]
  public void PowersReshapeTheStagedShapesAndSpendCharges() {
    Do("play");
    Stage(S(T.Cherry, 0, 0, 1, 0, 2, 0), Square(T.Grapes, 2), S(T.Clover, 0, 0, 0, 1));
    // Sevens keeps each shape's cell count and spends its only charge; Rotate then swaps each
    // width and height, leaving the 2×2 square as it was.
    string screen = Do("power Sevens");
    Assert.All(Staging.GetShapes(), s => Assert.Equal(T.Seven, s.def.value));
    Assert.Equal(new[] { 3, 4, 2 }, Staging.GetShapes().Select(s => s.def.blocks.Length));
    Assert.Contains("Sevens  (spent);", screen);
    screen = Do("power Rotate");
    Assert.Equal(new[] { (1, 3), (2, 2), (2, 1) }, Staging.GetShapes().Select(s => (s.def.width, s.def.height)));
    Assert.Contains("Rotate 2;", screen);
    screen = Do("power Ones");
    Assert.All(Staging.GetShapes(), s => Assert.Single(s.def.blocks));
    Assert.Contains("Ones 1;", screen);
    var old = Staging.GetShapes().Select(s => s.def).ToList();
    screen = Do("power Skip");
    Assert.Equal(3, Staging.GetShapes().Count);
    Assert.Empty(Staging.GetShapes().Select(s => s.def).Intersect(old));
    Assert.Contains("Skip 1;", screen);
    old = Staging.GetShapes().Select(s => s.def).ToList();
    Out.GetStringBuilder().Clear();
    Do("power Sevens");
    Assert.Equal(old, Staging.GetShapes().Select(s => s.def));
    Assert.DoesNotContain("power-sevens", Out.ToString());
  }

  [Fact]
  public void PauseStopsTheClockAndResumeGoesOn() {
    Do("play");
    GameClock clock = Find<GameClock>();
    Assert.Contains("PauseTitle: PAUSED", Do("pause"));
    float left = clock.TimeRemaining();
    Do("wait 3");
    Assert.Equal(left, clock.TimeRemaining());
    // The second pause resumes the clock, and by the time it returns one more second has run.
    Assert.Contains("PauseButton: PAUSE", Do("pause"));
    Assert.Equal(left - 1, clock.TimeRemaining(), 2);
  }

  [Fact]
  public void OutOfMovesTurnsToStoneAndEndsTheMatchOnce() {
    App.MatchParams.powers.Clear();
    Do("play");
    Fill(Cells((x, y) => (x + y) % 2 == 0));
    Stage(One(), One(), One());
    Do("drag 0 1 0");
    Do("drag 1 3 0");
    // seed the refill that the last drop brings with shapes of two or more cells: none fits
    MatchController match = Find<MatchController>();
    // The found seed helps only if the refill draws its three shapes from the generator as
    // GenerateRandomShape does here.
    int seed = Enumerable.Range(0, 99).First(n => {
      UnityEngine.Random.InitState(n);
      return Enumerable.Range(0, 3).All(_ => match.GenerateRandomShape().blocks.Length > 1);
    });
    UnityEngine.Random.InitState(seed);
    Do("drag 2 5 0");
    Assert.Equal(GameManager.State.Ended, GM.Status);
    Assert.Equal("stone", Board.GetBlock(3, 3).image.sprite.name);
    Do("wait 2");
    Assert.Equal("End", Engine.SceneName);
    MatchResults results = App.matchStats.results;
    // Three cherries at 10 make 30, an all-time best over an earlier high of 0; a single gameQuit
    // sound shows the end ran once.
    Assert.Equal((30, MatchResults.Rank.AllTime, 0), (results.score.value, results.score.rank, results.currentHighScore));
    Assert.Single(Regex.Matches(Out.ToString(), "gameQuit"));
  }

  [Fact]
  public void OutOfTimeCountsDownTurnsToGoldAndEnds() {
    // With 8 of the 12 seconds left, the countdown loop and warning start; at 13.5 elapsed the
    // scene is still Game with the staged blocks gold, and End follows.
    App.MatchParams.matchTime = 12;
    Do("play");
    Assert.DoesNotContain("countdown", Out.ToString());
    Do("wait 4");
    Assert.Contains("♪ countdown (loop)", Out.ToString());
    Assert.Contains("~ haptic Warning", Out.ToString());
    Do("wait 9.5");
    Assert.Equal("Game", Engine.SceneName);
    Assert.Contains(Staging.GetShapes().SelectMany(s => s.GetBlocks()), b => b.image.sprite.name == "gold");
    Do("wait 3");
    Assert.Equal("End", Engine.SceneName);
  }

  [Fact]
  public void QuitEndsTheMatch() {
    Do("play");
    Do("pause");
    Do("quit");
    Assert.Equal("End", Engine.SceneName);
    Assert.Contains("♪ gameQuit", Out.ToString());
  }

  [Fact]
  public void EndScreenCountsUpCompletesOnTapAndSubmits() {
    Do("play");
    // x < 3 != y < 3 fills rows 0-2 from x = 3 and columns 0-2 from y = 3, so the 3×3 of sevens at
    // 0, 0 completes six lines.
    Fill(Cells((x, y) => x < 3 != y < 3));
    Stage(Square(T.Seven, 3), One(), One());
    Do("drag 0 0 0");
    Do("pause");
    Do("quit");
    EndScreen end = Find<EndScreen>();
    // Just after quitting, the label is still counting up toward 15330, and a tap takes it
    // straight to the end.
    Assert.InRange(int.Parse(end.scoreLabel.text), 1, 15329);
    string screen = Do("tap");
    Assert.Contains("LINES CLEARED 6 [medal-gold]", screen);
    Assert.Matches(@"MOST PRODUCTIVE TILE 15330 \[seven-.\]\n", screen);
    Assert.Equal("15330", end.scoreLabel.text);
    Assert.Equal("15330", end.alltimeHighScore.label.text);
    Assert.Equal("6", end.lines[1].score.text);
    Do("submit");
    Assert.Contains("Score 15330 reported to highscores", Out.ToString());
    Assert.Equal("Home", Engine.SceneName);
    // opened with no App, it plays its sample results
    UnityEngine.Object.Destroy(App.gameObject);
    Engine.Tick();
    SceneManager.LoadScene("End");
    string sample = Do("wait 15");
    Assert.Contains("Score: 17560", sample);
    Assert.Contains("MOST PRODUCTIVE TILE 3928", sample);
  }

  /// <summary>
  /// Scores only the single tile dropped at 0, 0, reads the results before submit, and ends back on
  /// Home.
  /// </summary>
  MatchResults Match(T tile) {
    Do("play");
    Stage(One(tile), One(), One());
    Do("drag 0 0 0");
    Do("pause");
    Do("quit");
    MatchResults results = App.matchStats.results;
    Do("submit");
    return results;
  }

  [Fact]
  public void RecordsLastIntoTheNextMatchAndTheNextRun() {
    Assert.Equal(MatchResults.Rank.AllTime, Match(T.Cherry).score.rank);
    // A grape scores 20, beating the cherry's 10, so it ranks all-time and every previous best it
    // sees is 10.
    MatchResults r = Match(T.Grapes);
    Assert.Equal((MatchResults.Rank.AllTime, 10, 10, 10), (r.score.rank, r.currentDailyHighScore, r.currentWeeklyHighScore, r.currentHighScore));
    // a new run reads the records back from the file
    Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefs + ".other");
    PlayerPrefs.GetInt("none");
    Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefs);
    Boot();
    // A cherry's 10 is below the 20 read back, so it is unranked.
    r = Match(T.Cherry);
    Assert.Equal((MatchResults.Rank.Unranked, 20, 20, 20), (r.score.rank, r.currentDailyHighScore, r.currentWeeklyHighScore, r.currentHighScore));
  }

  [Fact]
  public void TutorialTakesTheLessonAndQuitsHome() {
    Assert.Contains("Message: 1/8", Do("tutorial"));
    Assert.Contains("Message: 2/8", Do("continue"));
    // 0, 5 is off the lesson's landing zone, so the shape stays in slot 1 and the board stays
    // empty.
    Do("drag 1 0 5");
    Assert.Empty(Filled());
    Assert.NotNull(Staging.GetShape(1));
    string screen = Do("drag 1 4 1");
    Assert.Equal(40, GM.GetScore());
    Assert.Contains("Message: 3/8", screen);
    Do("quit");
    Assert.Equal("Home", Engine.SceneName);
    // quit at the legend step, it no longer listens for grabs
    var grabs = (Delegate)typeof(GameManager).GetField("OnGrabShape", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
    Assert.DoesNotContain(grabs?.GetInvocationList() ?? new Delegate[0], d => d.Target is InteractiveTutorial);
  }

  [Fact]
  public void EasterEggPlaysTheAngelChoir() {
    Do("play");
    Do("egg");
    Assert.Contains("♪ angelChoir", Out.ToString());
  }
}
