/*
 * Drives a scripted tutorial as one coroutine that shows messages in order, stages fixed shapes,
 * animates a pointing finger toward their target and waits for the player between steps. Progress
 * rests on the carryOn flag. Continue and scoring drops set it, CanContinue uses it up once, and
 * StagingEmpty clears it when the staging area empties. Each staged shape's allowed board blocks
 * are stored by shape uid, applied as a whitelist when the shape is grabbed, and cleared after a
 * scoring drop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class InteractiveTutorial : MonoBehaviour
{
  public Image finger;
  public Image legend;
  public RectTransform gameElements;

  private App app;
  private GameManager game;
  private GameBoard board;
  private StagingArea staging;

  private TutorialMessage[] messages;

  private Sequence fingerAnim;
  private Sequence messageAnim;
  private bool carryOn;
  private Dictionary<int, int[]> landingZones;
  private int currentMessage = -1;

  void Awake()
  {
    app = FindObjectOfType<App>();
    game = FindObjectOfType<GameManager>();
    board = GetComponentInChildren<GameBoard>();
    staging = GetComponentInChildren<StagingArea>();

    // The true argument also finds inactive messages, and each is then activated so Show and Hide
    // can run on it.
    messages = GetComponentsInChildren<TutorialMessage>(true);
    foreach (TutorialMessage msg in messages)
    {
      msg.gameObject.SetActive(true);
    }
  }

  void Start()
  {
    // An empty power list starts a round with no powers.
    game.Setup(new List<(Power, int)>());
    finger.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
    legend.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);

    GameManager.OnGrabShape += HandleGrabShape;
    GameManager.OnDropShape += HandleDropShape;

    landingZones = new Dictionary<int, int[]>();

    StartCoroutine(ContinueTutorial());
  }

  void OnDestroy()
  {
    GameManager.OnGrabShape -= HandleGrabShape;
    GameManager.OnDropShape -= HandleDropShape;
    // Removed here too in case the object is destroyed while the coroutine still waits on a grab.
    GameManager.OnGrabShape -= ContinueOnGrabShape;
    KillFingerAnimation();
  }

  private void HandleGrabShape(Shape shape, Vector2 position)
  {
    if (fingerAnim != null)
    {
      fingerAnim.Rewind(true);
    }
    // Shapes staged with null zones, like the single wild block, store null and get an empty array
    // here.
    board.SetWhitelistBlocks(landingZones[shape.def.uid] ?? new int[] { });
  }

  private void ContinueOnGrabShape(Shape shape, Vector2 position)
  {
    Continue();
  }

  private void HandleDropShape(ShapeDropEvent ev)
  {
    if (ev.didScore)
    {
      // Only a scoring drop advances the script and clears the whitelist; a miss replays the
      // finger hint.
      carryOn = true;
      board.SetWhitelistBlocks(new int[] { });
    }
    else
    {
      RestartFingerAnimation();
    }
  }

  public void Continue()
  {
    // Cancels any pending Invoke of this method by name before setting the flag.
    CancelInvoke("Continue");
    carryOn = true;
  }

  public void Quit()
  {
    app.FinishTutorial();
  }

  private Sequence ShowNextMessage()
  {
    if (messageAnim != null)
    {
      // Killing with completion runs any pending Hide or Show callbacks of the previous sequence
      // first.
      messageAnim.Kill(true);
    }

    messageAnim = DOTween.Sequence();

    // The first call has no message to hide. Later calls hide the current one and wait 0.5 s
    // before showing the next. Once past the last message, they only hide.
    if (currentMessage >= 0)
    {
      messageAnim.InsertCallback(0, messages[currentMessage].Hide);
      messageAnim.AppendInterval(0.5f);
    }

    currentMessage++;
    if (currentMessage < messages.Length)
    {
      messageAnim.AppendCallback(messages[currentMessage].Show);
    }

    messageAnim.OnKill(() =>
                {
                  messageAnim = null;
                });

    return messageAnim;
  }

  private bool CanContinue()
  {
    if (carryOn)
    {
      // The flag is used up, so one Continue or scoring drop releases exactly one wait.
      carryOn = false;
      return true;
    }

    return false;
  }

  private bool StagingEmpty()
  {
    if (staging.IsEmpty())
    {
      // Clearing the flag keeps drops made during this stage from skipping the next CanContinue
      // wait.
      carryOn = false;
      return true;
    }

    return false;
  }

  private void StageShapes((ShapeDefinition, int[])[] props)
  {
    List<ShapeDefinition> defs = new List<ShapeDefinition>();
    foreach ((ShapeDefinition def, int[] zones) in props)
    {
      // Null entries are passed through to staging with no landing zone recorded.
      if (def != null)
      {
        landingZones[def.uid] = zones;
      }
      defs.Add(def);
    }

    game.SetStagingAreaShapes(defs);
  }

  private IEnumerator ContinueTutorial()
  {
    yield return new WaitForSeconds(0.5f);

    ShowNextMessage();
    // Released by a call to Continue.
    yield return new WaitUntil(CanContinue);
    yield return ShowNextMessage().WaitForCompletion();

    StageShapes(new(ShapeDefinition, int[])[]{
      (
        new ShapeDefinition(Cube.Type.Clover,
          new int[] { 0, 0, 1, 0, 2, 0, 2, 1 },
          false),
        new int[]{ 9, 10, 11, 19 }
      ),
      (
        new ShapeDefinition(Cube.Type.Cherry,
          new int[] { 0, 0, 1, 0, 1, 1, 0, 1 },
          true),
        new int[]{ 12, 13, 20, 21 }
      ),
      (
        new ShapeDefinition(Cube.Type.Cards,
          new int[] { 1, 0, 1, 1, 0, 1 },
          false),
        new int[]{ 15, 22, 23 }
      )});

    // Points from the middle slot's shape toward its target area; the wait below ends on the first
    // scoring drop.
    AnimateFinger(staging.GetShape(1).transform.position, board.GetWorldCoordinates(4, 1, 2, 2));
    yield return new WaitUntil(CanContinue);
    ShowNextMessage();

    // Fades the legend in, then pulses it between full and half opacity twice.
    Sequence anim = DOTween.Sequence()
           .Append(legend.DOFade(1.0f, 0.75f))
           .AppendInterval(0.2f)
           .Append(legend.DOFade(0.5f, 0.5f))
           .Append(legend.DOFade(1.0f, 0.75f))
           .AppendInterval(0.2f)
           .Append(legend.DOFade(0.5f, 0.5f))
           .Append(legend.DOFade(1.0f, 0.75f))
           .OnKill(() =>
           {
             anim = null;
           });
    // While subscribed, grabbing any shape advances the script, and the pulse is then finished at
    // once.
    GameManager.OnGrabShape += ContinueOnGrabShape;
    yield return new WaitUntil(CanContinue);
    GameManager.OnGrabShape -= ContinueOnGrabShape;
    if (anim != null)
    {
      anim.Kill(true);
    }

    yield return ShowNextMessage().WaitForCompletion();
    // The rest of the first three shapes must all be placed before the next message.
    yield return new WaitUntil(StagingEmpty);
    yield return ShowNextMessage().WaitForCompletion();

    StageShapes(new (ShapeDefinition, int[])[]{
      (
        null,
        null
      ),
      (
        new ShapeDefinition(
          Cube.Type.Diamond,
          new int[] { 0, 0, 1, 0, 2, 0 },
          true),
        new int[]{ 16, 17, 18 }
      ),
      (
        null,
        null
      )});
    AnimateFinger(staging.GetShape(1).transform.position, board.GetWorldCoordinates(0, 2, 3, 1));
    yield return new WaitUntil(StagingEmpty);
    KillFingerAnimation();
    yield return new WaitForSeconds(1.0f);
    ShowNextMessage();
    yield return new WaitForSeconds(1.0f);

    // Pre-fills the board with four shapes, 0.2 s apart, before the next shape is staged.
    board.AddShape(new ShapeDefinition(Cube.Type.Clover,
                                       new int[] { 0, 0, 1, 0, 1, 1, 1, 2 },
                                       false), 6, 5);
    yield return new WaitForSeconds(0.2f);
    board.AddShape(new ShapeDefinition(Cube.Type.Grapes,
                                       new int[] { 0, 0, 1, 0, 2, 0, 1, 1 },
                                       false), 5, 0);
    yield return new WaitForSeconds(0.2f);
    board.AddShape(new ShapeDefinition(Cube.Type.Diamond,
                                       new int[] { 0, 0, 1, 0, 1, 1, 0, 1 },
                                       true), 3, 2);
    yield return new WaitForSeconds(0.2f);
    board.AddShape(new ShapeDefinition(Cube.Type.Cards,
                                       new int[] { 0, 1, 1, 1, 2, 1, 2, 0 },
                                       false), 0, 2);
    yield return new WaitForSeconds(0.2f);

    StageShapes(new (ShapeDefinition, int[])[]{
      (
        null,
        null
      ),
      (
        new ShapeDefinition(Cube.Type.Seven,
          new int[] { 0, 0, 1, 0, 2, 0,
                      0, 1, 1, 1, 2, 1,
                      0, 2, 1, 2, 2, 2
          },
          true),
        new int[]{ 21, 22, 23, 29, 30, 31, 37, 38, 39 }
      ),
      (
        null,
        null
      )});

    AnimateFinger(staging.GetShape(1).transform.position, board.GetWorldCoordinates(5, 2, 3, 3));
    yield return new WaitUntil(StagingEmpty);
    KillFingerAnimation();
    yield return new WaitForSeconds(1.0f);
    ShowNextMessage();
    yield return new WaitForSeconds(1.0f);

    StageShapes(new (ShapeDefinition, int[])[]{
      (
        null,
        null
      ),
      (
        new ShapeDefinition(Cube.Type.Wild,
          new int[] { 0, 0 },
          true),
        null
      ),
      (
        null,
        null
      )});
    yield return new WaitUntil(StagingEmpty);
    yield return new WaitForSeconds(2.0f);
    ShowNextMessage();

    // Fades the game elements out, leaving the final message on screen.
    gameElements.GetComponent<CanvasGroup>().DOFade(0.0f, 1.0f);
  }

  private void AnimateFinger(Vector3 start, Vector3 end)
  {
    if (fingerAnim != null)
    {
      fingerAnim.Kill();
    }
    finger.transform.position = start;
    finger.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);

    // Loops forever: 1 s pause, a quick fade in, a 0.5 s move to the target, a fade out, then
    // another 1 s pause. A grab rewinds it and a missed drop restarts it from the top.
    fingerAnim = DOTween.Sequence()
                        .AppendInterval(1.0f)
                        .Append(finger.DOFade(1.0f, 0.1f))
                        .Append(finger.transform.DOMove(end, 0.5f).SetEase(Ease.InOutCirc))
                        .Append(finger.DOFade(0.0f, 0.2f))
                        .AppendInterval(1.0f)
                        .SetLoops(-1)
                        .OnKill(() =>
                        {
                          fingerAnim = null;
                        });
  }

  private void PauseFingerAnimation(Shape shape, Vector2 position)
  {
    if (fingerAnim != null)
    {
      fingerAnim.Rewind(true);
    }
  }

  private void RestartFingerAnimation()
  {
    if (fingerAnim != null)
    {
      fingerAnim.Restart(true);
    }
  }

  private void KillFingerAnimation()
  {
    if (fingerAnim != null)
    {
      fingerAnim.Kill();
    }
  }
}
