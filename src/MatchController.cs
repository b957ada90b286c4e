/*
 * Runs one match from setup to final score. Start reads the match parameters, keeps only the
 * powers the app can resolve, sets up the board and clock, subscribes to the static GameManager
 * events, and then starts the match after a short delay. Update watches the clock: it starts the
 * final-seconds warning once and ends the match when the clock stops. Each time the staging area
 * empties, a new set of three shapes is generated, and wild tiles become more likely over time.
 * Running out of moves, running out of time and quitting all end the match through EndTheGame,
 * which reports the score to the app.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;

public class MatchController : MonoBehaviour {
  public GameObject gameScreen, pauseScreen;

  // internal state
  private enum Screen { Game, Pause }

  private App app;
  private GameManager game;
  private GameClock clock;
  private GameBoard board;
  /// <summary>
  /// Probability of a wild tile on the next refill. It resets to the minimum when a wild tile
  /// appears and rises by the increment, up to the maximum, after each miss.
  /// </summary>
  private float wildTileChance;
  /// <summary>
  /// Count of wild tiles shown this match, compared against wildTileLimit.
  /// </summary>
  private int wildTileAppearances;
  /// <summary>
  /// Guards the final-seconds warning so Update starts it only once per match. StartMatch resets
  /// it.
  /// </summary>
  private bool gameAlmostOver;
  private Screen currentScreen = Screen.Game;

  /// <summary>
  /// These references are resolved here so that they are ready when Start uses them.
  /// </summary>
  private void Awake() {
    app = FindObjectOfType<App>();
    game = FindObjectOfType<GameManager>();
    clock = GetComponentInChildren<GameClock>();
    board = GetComponentInChildren<GameBoard>();
  }

  private void Start() {
    Cube.imageIndex++;
    App.MatchParamCollection initialState = app.MatchParams;

    // initial state for the match
    wildTileChance = initialState.wildTileChanceMin;
    // Power types for which app.GetPower returns null are dropped, so the bar only gets powers
    // that exist. Each entry keeps its starting number of uses.
    List<(Power, int)> powers = new List<(Power, int)>();
    foreach((Power.Type type, int uses) in initialState.powers) {
      Power power = app.GetPower(type);
      if(power != null) {
        powers.Add((power, uses));
      }
    }

    // The game screen is shown and the board and clock are set up here, but neither starts until
    // StartMatch runs after its delay.
    SetScreen(Screen.Game);
    app.Sfx.PlaySetup();
    game.Setup(powers);
    clock.Setup(initialState.matchTime);

    // These events are static, so they hold a reference to this instance. OnDestroy removes the
    // same handlers so a destroyed controller is not called later.
    GameManager.OnDropShape += GameManager_OnDropShape;
    GameManager.OnStagingAreaEmpty += GenerateNextShapes;
    GameManager.OnBoardFull += OutOfMoves;

    StartCoroutine(StartMatch());
  }

  /// <summary>
  /// Waits half a second, then starts the game, the match stats, the first shape batch and the
  /// clock, in that order. GenerateNextShapes calls NextLevel, so the first batch already counts as
  /// a level.
  /// </summary>
  private IEnumerator StartMatch() {
    gameAlmostOver = false;
    yield return new WaitForSeconds(0.5f);
    game.Begin();
    app.matchStats.StartMatch();
    GenerateNextShapes();
    clock.Begin();
    yield return null;
  }

  private void Update() {
    switch (clock.Status) {
      case GameClock.State.NotStarted:
      case GameClock.State.Paused:
      break;
      case GameClock.State.Running:
        if(!gameAlmostOver) {
          // When under ten seconds remain, the countdown begins; the flag stops it from being
          // restarted on later frames.
          if(clock.TimeRemaining() < 10f) {
            gameAlmostOver = true;
            StartCoroutine(GameAlmostOver());
          }
        }
      break;
      // EndTheGame returns at once when the status is already Ended, so a stopped clock after a
      // game over does nothing more.
      case GameClock.State.Stopped:
        // shut down the game if time ran out without game over
        if (game.Status != GameManager.State.Ended) OutOfTime();
      break;
    }
  }

  /// <summary>
  /// Plays the countdown sound once. On devices with haptics, it also pulses a warning vibration
  /// every second for as long as the game is still Playing.
  /// </summary>
  private IEnumerator GameAlmostOver() {
    app.Sfx.StartCountdown();
    if (MoreMountains.NiceVibrations.MMVibrationManager.HapticsSupported()) {
      while (game.Status == GameManager.State.Playing) {
        MoreMountains.NiceVibrations.MMVibrationManager.Haptic(MoreMountains.NiceVibrations.HapticTypes.Warning);
        yield return new WaitForSeconds(1f);
      }
    }
  }

  private void GameManager_OnDropShape(ShapeDropEvent dropEvent) {
    // Only scoring drops are passed to the match stats.
    if (!dropEvent.didScore) return;
    app.matchStats.DropShape(dropEvent.shapeDefinition, dropEvent.linesFilled, dropEvent.shapeScore, dropEvent.comboScore);
  }

  /// <summary>
  /// Builds the next three staging shapes. Each call advances the level first, so the wild tile
  /// check compares against the new level. A negative wildTileLimit means there is no limit.
  /// </summary>
  private void GenerateNextShapes() {
    List<ShapeDefinition> nextShapes = new List<ShapeDefinition>();

    app.matchStats.NextLevel();

    // maybe generate a wild card tile
    if(
      app.matchStats.level >= app.MatchParams.wildTileLevelMin &&
      (app.MatchParams.wildTileLimit < 0 || wildTileAppearances < app.MatchParams.wildTileLimit)
    ) {
      // On a hit, the wild tile is added first and two random shapes are inserted around it, so it
      // can end up first, second or third.
      if(app.Random() < wildTileChance) {
        wildTileChance = app.MatchParams.wildTileChanceMin;
        wildTileAppearances++;
        nextShapes.Add(new ShapeDefinition(Cube.Type.Wild, new[] { new ShapeDefinition.Block(0, 0) }, true));
        nextShapes.Insert(RandomInt(0, 1), GenerateRandomShape());
        nextShapes.Insert(RandomInt(0, 2), GenerateRandomShape());
      } else {
        // On a miss the chance rises. For example, with a minimum of 0.1, an increment of 0.05 and
        // a maximum of 0.3, misses give 0.15, then 0.2, and so on, and the chance stays at 0.3
        // after that.
        wildTileChance = Mathf.Min(wildTileChance + app.MatchParams.wildTileChanceIncrement, app.MatchParams.wildTileChanceMax);
      }
    }

    // Tops the list up to three, so without a wild tile all three shapes are random.
    while (nextShapes.Count < 3) {
      nextShapes.Add(GenerateRandomShape());
    }

    game.SetStagingAreaShapes(nextShapes);
  }

  // generate a random shape from one of the predefined styles
  public ShapeDefinition GenerateRandomShape() {
    // Axial shapes (single, square, 3x3 box and ring) look the same after the transforms below, so
    // those transforms are skipped for them.
    bool axial = false;
    Cube.Type color = PickRandom(new[] { Cube.Type.Cherry, Cube.Type.Grapes, Cube.Type.Clover, Cube.Type.Diamond, Cube.Type.Cards, Cube.Type.Seven });
    // Offsets hold flat pairs: even indices are the first coordinate and odd indices the second.
    int[] offsets = new int[0];
    int shapeOption = RandomInt(0, 11);
    switch (shapeOption) {
      // single
      case 0:
      offsets = new int[2];
      axial = true;
      break;
      // dual in this orientation: ⛶
      case 1:
      offsets = new [] { 0,0, 0,1 };
      break;
      // L, reverse L, inverted L, inverted reverse L
      case 2:
      offsets = new [] { 0,1, 1,1, 2,0, 2,1 };
      break;
      // long adjacent
      case 3:
      offsets = new [] { 0,0, 0,1, 0,2, 0,3 };
      break;
      // square
      case 4:
      offsets = new [] { 0,0, 0,1, 1,1, 1,0 };
      axial = true;
      break;
      // toothy with two variations
      case 5:
      offsets = new[] { 0,0, 1,0, 1,1, 2,1 };
      break;
      // T
      case 6:
      offsets = new[] { 0,0, 0,1, 1,1, 0,2 };
      break;
      // three in a row
      case 7:
      offsets = new[] { 0,0, 0,1, 0,2 };
      break;
      // large L
      case 8:
      offsets = new[] { 0,0, 1,0, 2,0, 2,1, 2,2 };
      break;
      // box
      case 9:
      if(RandomInt(0, 1) == 1) {
        offsets = new[] { 0,0, 0,1, 0,2, 1,0, 1,1, 1,2, 2,0, 2,1, 2,2 };
      } else {
        offsets = new[] { 0,0, 1,0, 2,0, 2,1, 2,2, 1,2, 0,2, 0,1 };
      }
      axial = true;
      break;
      // five adjacent
      case 10:
      offsets = new[] { 0,0, 0,1, 0,2, 0,3, 0,4 };
      break;
      // two adjacent with one embedded
      case 11:
      offsets = new[] { 0,0, 0,1, 1,1 };
      break;
    }

    // possibly rotate the shape or mirror its horizontal or vertical axes to generate additional random shapes
    if(!axial && RandomInt(0, 1) == 1) {
      int[] swapX = new int[offsets.Length];
      int offsetWidth = 0, offsetHeight = 0;
      for(int i = 0; i < swapX.Length; i += 2) {
        offsetWidth = Mathf.Max(offsetWidth, offsets[i] + 1);
        offsetHeight = Mathf.Max(offsetHeight, offsets[i + 1] + 1);
      }
      for(int i = 0; i < swapX.Length; i += 2) {
        swapX[i] = offsets[i + 1];
        swapX[i + 1] = offsetWidth - offsets[i] - 1;
      }
      offsets = swapX;
    }
    // Mirrors the first coordinate about its largest value. The L {0,1, 1,1, 2,0, 2,1} has a
    // maximum of 2 and becomes {2,1, 1,1, 0,0, 0,1}. Each array is newly allocated in the switch,
    // so changing it in place is fine.
    if(!axial && RandomInt(0, 1) == 1) {
      int offsetWidthMax = 0;
      for(int i = 0; i < offsets.Length; i += 2) {
        offsetWidthMax = Mathf.Max(offsetWidthMax, offsets[i]);
      }
      for(int i = 0; i < offsets.Length; i += 2) {
        offsets[i] = offsetWidthMax - offsets[i];
      }
    }
    // Mirrors the second coordinate in the same way, using the odd indices. Together, the three
    // optional transforms give each base shape up to eight orientations.
    if(!axial && RandomInt(0, 1) == 1) {
      int offsetWidthMax = 0;
      for(int i = 1; i < offsets.Length; i += 2) {
        offsetWidthMax = Mathf.Max(offsetWidthMax, offsets[i]);
      }
      for(int i = 1; i < offsets.Length; i += 2) {
        offsets[i] = offsetWidthMax - offsets[i];
      }
    }

    // Turns the flat pairs into blocks.
    List<ShapeDefinition.Block> blocks = new List<ShapeDefinition.Block>();
    for(int i = 0; i < offsets.Length; i += 2) {
      blocks.Add(new ShapeDefinition.Block(offsets[i], offsets[i + 1]));
    }

    return new ShapeDefinition(color, blocks.ToArray(), axial);
  }

  /// <summary>
  /// Removes the handlers added in Start.
  /// </summary>
  private void OnDestroy() {
    GameManager.OnDropShape -= GameManager_OnDropShape;
    GameManager.OnStagingAreaEmpty -= GenerateNextShapes;
    GameManager.OnBoardFull -= OutOfMoves;
  }

  public void Begin() {
  }

  /// <summary>
  /// Exactly one of the two screens is active at a time, and currentScreen tracks which one.
  /// </summary>
  private void SetScreen(Screen which) {
    gameScreen.SetActive(which == Screen.Game);
    pauseScreen.SetActive(which == Screen.Pause);
    currentScreen = which;
  }

  /// <summary>
  /// Toggles between paused and playing, pausing or resuming the clock with the screen. It is
  /// ignored once the game has ended.
  /// </summary>
  public void Pause() {
    if(game.Status == GameManager.State.Ended)
      return;
    if(currentScreen == Screen.Pause) {
      clock.Resume();
      SetScreen(Screen.Game);
    } else {
      clock.Pause();
      SetScreen(Screen.Pause);
    }
  }

  public void Resume() {
  }

  public void PlayEasterEgg() {
    app.Sfx.PlayAngelChoir();
  }

  /*
    The game is always over in one of two ways. You either ran
    out of time or ran out of moves. Ending the game gives a score
    based on the overall performance.
   */

  public void OutOfMoves() {
    // Each way of ending picks its own end animation: stone when out of moves, gold when out of
    // time, and none when quitting.
    StartCoroutine(EndTheGame(GameManager.EndAnimation.TurnToStone));
  }

  public void OutOfTime() {
    StartCoroutine(EndTheGame(GameManager.EndAnimation.TurnToGold));
  }

  public void QuitMatch() {
    app.Sfx.PlayGameQuit();
    StartCoroutine(EndTheGame(GameManager.EndAnimation.None));
  }

  /// <summary>
  /// Stops the clock and the countdown sound first, waits for the board's end animation to finish,
  /// and only then hands the final score to the app.
  /// </summary>
  private IEnumerator EndTheGame(GameManager.EndAnimation endAnimation) {
    if (game.Status == GameManager.State.Ended) yield break;
    clock.Stop();
    app.Sfx.StopCountdown();
    yield return game.End(endAnimation);
    app.EndMatch(game.GetScore());
  }

  private int RandomInt(int min, int max) {
    return app.RandomInRange(min, max);
  }

  /// <summary>
  /// Uses the last valid index as the upper bound for RandomInt.
  /// </summary>
  private T PickRandom<T>(T[] source) {
    return source[RandomInt(0, source.Length - 1)];
  }
}
