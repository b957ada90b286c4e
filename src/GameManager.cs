/*
 * Runs one round of the puzzle. It links the board, staging area, power bar and score counter
 * found among its children, passes grab, drag and drop input to the board's ghost placement, and
 * announces each step through static events. Setup must run before Begin, and UsePower only acts
 * while Playing. After shapes are staged, dropped or changed by a power, CheckForFullBoard decides
 * whether a move remains, makes the helpful powers wiggle, or raises OnBoardFull. End runs a stone
 * or gold animation over board and staging blocks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using MoreMountains.NiceVibrations;

public class GameManager : MonoBehaviour
{
  public enum State
  {
    Created, Setup, Playing, Ended
  };
  public enum EndAnimation
  {
    None, TurnToStone, TurnToGold
  };

  public delegate void HandleShapeEvent(Shape shape, Vector2 worldPosition);
  public static event HandleShapeEvent OnGrabShape;
  public static event HandleShapeEvent OnDragShape;

  public delegate void HandleDropShapeEvent(ShapeDropEvent dropEvent);
  public static event HandleDropShapeEvent OnDropShape;

  public delegate void HandleUsePowerEvent(Power.Type which);
  public static event HandleUsePowerEvent OnUsePower;

  public delegate void GameManagerEvent();
  public static event GameManagerEvent OnStagingAreaEmpty;
  public static event GameManagerEvent OnBoardFull;

  public State Status { get; private set; }
  public Dictionary<Power, int> PowerCharges { get; private set; }

  private App app;

  private GameBoard board;
  private StagingArea staging;
  private PowerBar powerBar;
  private ScoreCounter scoreCounter;

  private int score;

  public float shapeDragOffset = 2.0f;

  private void Awake()
  {
    app = FindObjectOfType<App>();

    board = transform.GetComponentInChildren<GameBoard>();
    staging = transform.GetComponentInChildren<StagingArea>();
    powerBar = transform.GetComponentInChildren<PowerBar>();
    scoreCounter = transform.GetComponentInChildren<ScoreCounter>();
  }

  public void Setup(List<(Power, int)> initialPowers)
  {
    board.Setup(GameBoard.OpeningAnimation.Ripple);
    // The staging area is only told whether the power list is non-empty.
    staging.Setup(initialPowers.Count > 0);
    powerBar.Setup(initialPowers);

    PowerCharges = new Dictionary<Power, int>();
    // Dictionary.Add throws if the same Power appears twice in the list.
    foreach ((Power p, int count) in initialPowers)
    {
      PowerCharges.Add(p, count);
    }

    score = 0;

    Status = State.Setup;
  }

  public void Begin()
  {
    Status = State.Playing;
  }

  public void SetStagingAreaShapes(List<ShapeDefinition> shapes)
  {
    app.Sfx.PlayNewShapes();

    staging.SetShapes(shapes);

    CheckForFullBoard();
  }

  /// <summary>
  /// Coroutine: callers yield on it to wait until the chosen end animation has finished; with None
  /// it only plays the quit sound and returns at once.
  /// </summary>
  public IEnumerator End(EndAnimation endAnimation)
  {
    Status = State.Ended;

    board.End();

    staging.SetEnabledSlots(new bool[] { false, false, false });

    switch (endAnimation)
    {
      case EndAnimation.TurnToStone:
        yield return TurnEverythingToStone().WaitForCompletion();
        break;
      case EndAnimation.TurnToGold:
        yield return TurnEverythingGold().WaitForCompletion();
        break;
      default:
        app.Sfx.PlayGameQuit();
        break;
    }
  }

  public void UsePower(Power.Type which)
  {
    Debug.Log($"UserPower({which})");
    if (Status != State.Playing)
    {
      return;
    }

    Debug.Log("=>1");
    Power power = app.GetPower(which);
    if (!PowerCharges.ContainsKey(power))
    {
      return;
    }

    Debug.Log("=>2");
    // Zero charges means the power is used up. A negative count is never decremented, so that
    // power can be used any number of times.
    int charges = PowerCharges[power];
    if (charges == 0)
    {
      return;
    }

    Debug.Log("=>3");
    if (charges > 0)
    {
      PowerCharges[power]--;
    }

    OnUsePower?.Invoke(power.type);
    powerBar.SetCharges(PowerCharges);

    app.Sfx.Play(power.sound);

    // Any drag in progress is reset before the staging shapes are upgraded, shrunk, skipped or
    // rotated.
    staging.ResetDragging();

    Debug.Log("=>4");
    switch (which)
    {
      case Power.Type.Sevens:
        staging.UpgradeShapes(Cube.Type.Seven);
        break;
      case Power.Type.Ones:
        staging.ShrinkShapes();
        break;
      case Power.Type.Skip:
        // Skip changes no shapes here; it only raises OnStagingAreaEmpty as if the area had been
        // cleared.
        EmitStagingAreaEmpty();
        break;
      case Power.Type.Rotate:
        staging.RotateShapes();
        break;
    }

    CheckForFullBoard();
  }

  public void EmitGrabShape(Shape shape, Vector2 position)
  {
    OnGrabShape?.Invoke(shape, position);
    app.Sfx.PlayPickUpShape();
    if (MMVibrationManager.HapticsSupported())
    {
      MMVibrationManager.Haptic(HapticTypes.LightImpact);
    }

    board.CreateGhost(shape, position);
  }

  public void EmitDragShape(Shape shape, Vector2 position)
  {
    OnDragShape?.Invoke(shape, position);
    board.MoveGhost(shape, position);
  }

  public void EmitDropShape(Shape shape, Vector2 position)
  {
    // The board decides whether the ghost's position counts. The shape is removed from staging
    // only when the drop scored; otherwise it is left in staging.
    ShapeDropEvent ev = board.TryToApplyGhost(shape);
    OnDropShape?.Invoke(ev);

    if (ev.didScore)
    {
      staging.DestroyShape(shape);
      CheckForFullBoard();
    }
  }

  public int GetScore()
  {
    return score;
  }

  public void EmitScore(int amount)
  {
    // The running total lives here; the counter only displays it.
    score += amount;
    scoreCounter.SetScore(score);
  }

  public void EmitVisualScore(int amount, Vector3 source)
  {
    // Flies a floating score label from the scoring point into the score counter.
    Vector3 center = scoreCounter.GetCenter();

    GameObject label = Instantiate(app.scoreLabelPrefab);
    label.transform.SetParent(transform, false);
    label.transform.position = source;
    label.GetComponent<ScoreValue>().SetValue(amount);

    // Create a bezier curve with a central control point that is
    // a bit off to the side.
    Vector3 cp = new Vector3((source.x + center.x) * 0.5f, (source.y + center.y) * 0.5f, center.z);
    // Example: source (-6, 0) and center (0, 6) give midpoint (-3, 3) and distance about 8.49.
    // That makes an offset of about 0.71, negated because source.x is negative, so cp is about
    // (-3.71, 2.29).
    float distance = Mathf.Sqrt(Mathf.Pow(center.x - source.x, 2) + Mathf.Pow(center.y - source.y, 2));
    float cpOffset = distance / 12.0f;
    if (source.x < 0)
    {
      cpOffset *= -1;
    }
    cp.x += cpOffset;
    cp.y += cpOffset;

    float duration = 0.5f;
    // Timing: a 0.2 s pop to 1.5x, then 0.5 s of path, shrink and fade running together, then the
    // counter's punch.
    DOTween.Sequence()
                            .Append(label.transform.DOScale(new Vector3(1.5f, 1.5f, 1.0f), 0.2f))
                            .Append(label.transform
                                       .DOPath(new Vector3[] { cp, center }, duration, PathType.CatmullRom, PathMode.Full3D, 10)
                                       .SetEase(Ease.OutCubic))
                            .Join(label.transform.DOScale(Vector3.one, duration))
                            .Join(label.GetComponent<CanvasGroup>().DOFade(0.3f, duration))
                            .Append(scoreCounter.Punch())
                          .OnKill(() =>
                          {
                            // The label is destroyed only when this sequence is killed, so it must
                            // not be killed early by other code while still needed.
                            Destroy(label);
                          });
  }

  public void EmitStagingAreaEmpty()
  {
    OnStagingAreaEmpty?.Invoke();
  }

  private void CheckForFullBoard()
  {
    List<ShapeDefinition> shapeDefs = new List<ShapeDefinition>();
    foreach (Shape shape in staging.GetShapes())
    {
      shapeDefs.Add(shape.def);
    }

    // Wiggles are cleared first, so a board that fits again stops every wiggle.
    powerBar.ToggleButtonWiggles(new List<Power.Type>());

    if (board.WillShapesFit(shapeDefs))
    {
      return;
    }

    // Can we fit pieces if we use a Rotate?
    List<Power.Type> helpfulPowers = new List<Power.Type>();
    foreach (Power p in PowerCharges.Keys)
    {
      int charges = PowerCharges[p];
      if (charges == 0)
      {
        continue;
      }

      if (p.type == Power.Type.Rotate)
      {
        // A negative, unlimited count gets 3 tries. Rotations build up on the same list, so try
        // one tests a single turn and try two a double turn. Each try that fits adds Rotate again,
        // so the type can appear more than once.
        for (int c = (charges < 0 ? 3 : charges) - 1; c >= 0; c--)
        {
          for (int i = 0; i < shapeDefs.Count; i++)
          {
            shapeDefs[i] = ShapeDefinition.Rotate(shapeDefs[i]);
          }

          if (board.WillShapesFit(shapeDefs))
          {
            helpfulPowers.Add(p.type);
          }
        }
      }
      else if (p.preventsGameOver)
      {
        helpfulPowers.Add(p.type);
      }
    }

    if (helpfulPowers.Count > 0)
    {
      powerBar.ToggleButtonWiggles(helpfulPowers);
      return;
    }

    // Raised only when nothing fits and no power can help.
    OnBoardFull?.Invoke();
  }

  private Sequence TurnEverythingToStone()
  {
    Sequence anim = DOTween.Sequence();
    anim.AppendCallback(app.Sfx.PlayGameQuit);

    foreach (Shape shape in staging.GetShapes())
    {
      foreach (((int x, int y) coords, Block block) in shape.GetBlocksAndCoordinates())
      {
        // Staging blocks start turning at time 0, alongside the board itself.
        anim.Insert(0, block.Die(Block.DeathAnimation.TurnToStone, 0.4f));
      }
    }

    float animDelay = 0.25f;
    float animDuration = 0.5f;
    float timeOffset = 0f;

    anim.Insert(0, board.TurnToStone(animDuration * 4));
    // Rings spread out from the centre of an 8x8 grid: ring r covers the square from 4 - r to 3 +
    // r. Ring 1 is the central 2x2 and ring 4 the outer edge, starting at 0, 0.25, 0.5 and 0.75 s.
    for (int ring = 1; ring <= 4; ring++)
    {
      timeOffset = (ring - 1) * animDelay;
      for (int i = 4 - ring; i < 4 + ring; i++)
      {
        anim.Insert(timeOffset, board.GetBlock(i, 4 - ring).Die(Block.DeathAnimation.TurnToStone, animDuration));
        anim.Insert(timeOffset, board.GetBlock(i, 3 + ring).Die(Block.DeathAnimation.TurnToStone, animDuration));
      }

      // Ring 1's two rows already cover all four of its blocks, so it has no side columns to add.
      if (ring == 1)
      {
        continue;
      }

      // Side columns skip the corner rows, which the row loop has already covered.
      for (int j = 5 - ring; j < 3 + ring; j++)
      {
        anim.Insert(timeOffset, board.GetBlock(4 - ring, j).Die(Block.DeathAnimation.TurnToStone, animDuration));
        anim.Insert(timeOffset, board.GetBlock(3 + ring, j).Die(Block.DeathAnimation.TurnToStone, animDuration));
      }
    }

    return anim;
  }

  private Sequence TurnEverythingGold()
  {
    Sequence anim = DOTween.Sequence();
    anim.AppendCallback(app.Sfx.PlayGameOver);

    List<Block> blocks = new List<Block>();

    // Get all blocks and randomize their order
    foreach (((int x, int y) coords, Block block) in board.GetBlocks())
    {
      blocks.Add(block);
    }

    foreach (Shape shape in staging.GetShapes())
    {
      blocks.AddRange(shape.GetBlocks());
    }

    System.Random rng = new System.Random();
    int n = blocks.Count;
    // Shuffles in place by swapping each position, from the end down, with a random earlier index.
    while (n-- > 1)
    {
      int k = rng.Next(n);
      Block temp = blocks[k];
      blocks[k] = blocks[n];
      blocks[n] = temp;
    }

    // Break all our blocks into batches
    int batches = Mathf.Clamp(blocks.Count, 3, 12);
    int batchSize = Mathf.CeilToInt(blocks.Count / (float)batches);
    int i = 0;

    for (int batch = 0; batch < batches; batch++)
    {
      float at = batch * 0.2f; // Start each batch after the last plus a bit
      anim.InsertCallback(at, () =>
      {
        app.Sfx.PlayTileGoldify();
      });
      for (int b = 0; b < batchSize; b++)
      {
        if (i >= blocks.Count)
        {
          break;
        }

        // Don't let smacking happens in perfect simultaneity
        anim.Insert(at + Random.value * 0.05f, blocks[i++].Die(Block.DeathAnimation.TurnToGold, 0.4f));
      }
    }

    return anim;
  }
}
