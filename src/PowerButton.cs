/*
 * Shows one power's button and its charge count, animating between the Setup, Enabled and Disabled
 * looks with DOTween. Init snaps the button to Setup, and each SetCharges call moves it to Enabled
 * or Disabled. While Enabled, Update makes the graphic wiggle when this is requested.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PowerButton : MonoBehaviour {
  public enum State { Setup, Enabled, Disabled };

  public Image background, backgroundDisabled, counterBackground;
  public Text counterLabel;
  public RectTransform powerGraphic;
  public Image powerGraphicEnabled, powerGraphicDisabled;

  private State currentState;
  private Power power;
  private Color transparent = new Color(255, 255, 255, 0);
  /// <summary>
  /// Resting x offsets when Enabled: the graphic moves left and the counter moves right. Setup and
  /// Disabled keep both at x = 0.
  /// </summary>
  private Vector3 normalGraphicPosition = new Vector3(-14, 0);
  private Vector3 normalCounterPosition = new Vector3(22, 0);
  private bool wiggling;
  private Sequence currentAnimation;

  void Update() {
    // animate the power UI while the button is enabled
    if(currentState == State.Enabled) {
      if(wiggling) {
        // The rotation swings between -2.5 and 2.5 degrees, and the scale between 0.9 and 1.1.
        powerGraphic.rotation = Quaternion.Euler(0, 0, Mathf.PingPong(Time.time * 30f, 5f) - 2.5f);
        float scale = Mathf.PingPong(Time.time * 0.6f, 0.2f) + 0.9f;
        powerGraphic.localScale = new Vector3(scale, scale, 1f);
      } else if(!powerGraphic.rotation.Equals(Quaternion.identity)) {
        powerGraphic.rotation = Quaternion.identity;
        powerGraphic.localScale = Vector3.one;
      }
    }
  }

  public void Init(Power thePower) {
    power = thePower;
    SetState(State.Setup);
    powerGraphicEnabled.sprite = power.button;
    powerGraphicEnabled.SetNativeSize();
    powerGraphicDisabled.sprite = power.grayButton;
    powerGraphicDisabled.SetNativeSize();
  }

  public void SetCharges(int num) {
    SetChargeLabel(num);

    // Negative charges count as enabled and show "∞". Zero disables the button and leaves the
    // label empty.
    SetState(num == 0 ? State.Disabled : State.Enabled);
  }

  // fired when the button is clicked
  public void OnClick() {
    // The button must sit under a GameManager in the hierarchy.
    GetComponentInParent<GameManager>().UsePower(power.type);
  }

  public void Wiggle(bool wiggle) {
    wiggling = wiggle;
  }

  // set the button state, animating the transition from the current state
  private Sequence SetState(State nextState) {
    Sequence anim = DOTween.Sequence();
    // Any unfinished transition is completed first, so its tweens do not fight the new one and its
    // end values are in place.
    if(currentAnimation != null && !currentAnimation.IsComplete()) currentAnimation.Complete();
    switch(nextState) {
      // Setup snaps straight to the centered look, with the counter hidden and the enabled graphic
      // visible, without animating.
      case State.Setup:
      currentState = State.Setup;

      background.color = Color.white;
      backgroundDisabled.color = transparent;

      counterBackground.transform.localPosition = Vector3.zero;
      counterBackground.color = transparent;
      counterLabel.transform.localPosition = Vector3.zero;
      counterLabel.color = transparent;

      powerGraphic.localPosition = Vector3.zero;
      powerGraphicEnabled.color = Color.white;
      powerGraphicDisabled.color = transparent;
      break;

      default:
      // Only a change between different states animates. Enabled to Enabled, when only the count
      // changes, or Disabled to Disabled leaves an empty sequence.
      if(currentState == State.Setup && nextState == State.Enabled) {
        anim.Append(powerGraphic.DOLocalMoveX(normalGraphicPosition.x, 0.3f));
        anim.Join(counterBackground.transform.DOLocalMoveX(normalCounterPosition.x, 0.3f));
        anim.Join(counterBackground.DOFade(1, 0.3f));
        anim.Join(counterLabel.transform.DOLocalMoveX(normalCounterPosition.x, 0.3f));
        anim.Join(counterLabel.DOFade(1, 0.3f));
      } else if(currentState == State.Setup && nextState == State.Disabled) {
        anim.Append(background.DOFade(0, 0.2f));
        anim.Join(backgroundDisabled.DOFade(1, 0.2f));
        anim.Join(powerGraphicEnabled.DOFade(0, 0.3f));
        anim.Join(powerGraphicDisabled.DOFade(1, 0.3f));
      } else if(currentState == State.Enabled && nextState == State.Disabled) {
        anim.Append(background.DOFade(0, 0.2f));
        anim.Join(backgroundDisabled.DOFade(1, 0.2f));
        anim.Join(powerGraphicEnabled.DOFade(0, 0.3f));
        anim.Join(powerGraphicDisabled.DOFade(1, 0.3f));
        anim.Join(powerGraphic.DOLocalMoveX(0, 0.3f));
        anim.Join(counterBackground.transform.DOLocalMoveX(0, 0.3f));
        anim.Join(counterBackground.DOFade(0, 0.2f));
        anim.Join(counterLabel.transform.DOLocalMoveX(0, 0.3f));
        anim.Join(counterLabel.DOFade(0, 0.2f));
      } else if(currentState == State.Disabled && nextState == State.Enabled) {
        anim.Append(background.DOFade(1, 0.2f));
        anim.Join(backgroundDisabled.DOFade(0, 0.2f));
        anim.Join(powerGraphicEnabled.DOFade(1, 0.3f));
        anim.Join(powerGraphicDisabled.DOFade(0, 0.3f));
        anim.Join(powerGraphic.DOLocalMoveX(normalGraphicPosition.x, 0.3f));
        anim.Join(counterBackground.transform.DOLocalMoveX(normalCounterPosition.x, 0.3f));
        anim.Join(counterBackground.DOFade(1, 0.3f));
        anim.Join(counterLabel.transform.DOLocalMoveX(normalCounterPosition.x, 0.3f));
        anim.Join(counterLabel.DOFade(1, 0.3f));
      }
      break;
    }
    currentAnimation = anim;
    // The state is recorded after the transition is chosen, because the branches compare against
    // the old state.
    currentState = nextState;
    return anim;
  }

  private void SetChargeLabel(int count) {
    string txt = "";
    if(count < 0) txt = "∞";
    else if(count == 0) txt = "";
    else txt = count.ToString();
    counterLabel.text = txt;
  }
}
