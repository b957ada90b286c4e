/*
 * Builds and drives the row of power buttons, one per power type, keyed by type for later charge
 * and wiggle updates.
 */
using System.Collections.Generic;
using UnityEngine;

public class PowerBar : MonoBehaviour {
  public GameObject buttonPrefab;

  private Dictionary<Power.Type, PowerButton> buttons;

  public void Setup(List<(Power, int)> powers) {
    // With no powers the bar hides and buttons stays null. The activeSelf check in
    // ToggleButtonWiggles relies on this.
    if(powers.Count == 0) {
      gameObject.SetActive(false);
      return;
    }

    // populate buttons from the provided powers
    buttons = new Dictionary<Power.Type, PowerButton>();
    gameObject.SetActive(true);
    RectTransform rt = GetComponent<RectTransform>();
    // The width is 102 plus 140 per button; for example, three powers give 522. The height is
    // unchanged.
    rt.sizeDelta = new Vector2(102 + (140 * powers.Count), rt.sizeDelta.y);
    foreach((Power power, int count) in powers) {
      PowerButton button = Instantiate(buttonPrefab, transform).GetComponent<PowerButton>();
      button.Init(power);
      button.SetCharges(count);
      // A repeated power type makes Dictionary.Add throw.
      buttons.Add(power.type, button);
    }
  }

  public void SetCharges(Dictionary<Power, int> powersConfig) {
    foreach(KeyValuePair<Power, int> config in powersConfig) {
      // Every key must be a power passed to Setup, otherwise the indexer throws.
      buttons[config.Key.type].SetCharges(config.Value);
    }
  }

  public void ToggleButtonWiggles(List<Power.Type> buttonsToWiggle) {
    if(!gameObject.activeSelf) return;
    foreach(Power.Type type in buttons.Keys) {
      buttons[type].Wiggle(buttonsToWiggle.Contains(type));
    }
  }
}
