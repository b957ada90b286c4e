/*
 * A board cell or a shape's cell: shows its tile's sprite, tinted by its state, bursts when its
 * line clears and turns to stone or gold when the match ends.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class Block : MonoBehaviour {
  public enum State { Normal, Hilite, Full, Ghost };
  public enum DeathAnimation { TurnToStone, TurnToGold };

  public Image image;
  public Sprite stone, gold;

  public State state { get; private set; }
  public Cube.Type type { get; private set; }

  private App app;

  void Awake() {
    app = FindObjectOfType<App>();
  }

  public void Setup(Cube.Type theType, State theState) {
    SetState(theState, theType);
  }

  public void SetState(State nextState, Cube.Type nextType) {
    state = nextState;
    type = nextType;
    image.sprite = app.GetCube(type).Image();
    switch(state) {
      case State.Hilite:
      image.color = new Color(1f, 1f, 0.6f, 1f);
      break;
      case State.Full:
      image.color = new Color(1f, 0.9f, 0.5f, 1f);
      break;
      case State.Ghost:
      image.color = new Color(1f, 1f, 1f, 0.5f);
      break;
      default:
      image.color = Color.white;
      break;
    }
  }

  // the burst grows with the number of lines cleared at once
  public void Explode(Cube.Type nextType, int lines) {
    SetState(State.Normal, nextType);
    transform.localScale = Vector3.one;
    transform.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f) * lines, 0.3f, lines + 1, 1f);
  }

  public Tween Die(DeathAnimation animation, float duration) {
    Sprite sprite = animation == DeathAnimation.TurnToStone ? stone : gold;
    return DOTween.Sequence()
      .Append(transform.DOScale(0.8f, duration * 0.5f))
      .AppendCallback(() => {
        image.sprite = sprite;
        image.color = Color.white;
      })
      .Append(transform.DOScale(1f, duration * 0.5f).SetEase(Ease.OutBack));
  }
}
