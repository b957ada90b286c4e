/*
 * The game's sounds, on the App's object. Effects play as one-shots; the counting, the wild-tile
 * music and the countdown loop on their own sources until they are stopped.
 */
using UnityEngine;

public class Sfx : MonoBehaviour {
  public AudioClip angelChoir, blockExplode, counting, dropWildTile, gameOver, gameQuit;
  public AudioClip lineComplete, lineCombo, lineJackpot;
  public AudioClip medalPop, newShapes, pickUpShape, placeShape, setup, tileGoldify;
  public AudioClip wildTileExplosion, wildMusic, countdown;

  private AudioSource effects, countingLoop, wildLoop, countdownLoop;

  void Awake() {
    effects = gameObject.AddComponent<AudioSource>();
    countingLoop = gameObject.AddComponent<AudioSource>();
    wildLoop = gameObject.AddComponent<AudioSource>();
    countdownLoop = gameObject.AddComponent<AudioSource>();
  }

  public void Play(AudioClip clip) {
    effects.PlayOneShot(clip);
  }

  public void PlayAngelChoir() { Play(angelChoir); }
  public void PlayBlockExplode() { Play(blockExplode); }
  public void PlayDropWildTile() { Play(dropWildTile); }
  public void PlayGameOver() { Play(gameOver); }
  public void PlayGameQuit() { Play(gameQuit); }
  public void PlayMedalPop() { Play(medalPop); }
  public void PlayNewShapes() { Play(newShapes); }
  public void PlayPickUpShape() { Play(pickUpShape); }
  public void PlayPlaceShape() { Play(placeShape); }
  public void PlaySetup() { Play(setup); }
  public void PlayTileGoldify() { Play(tileGoldify); }
  public void PlayWildTileExplosion() { Play(wildTileExplosion); }

  // 1 = normal, 2 = combo, 3 or more = jackpot
  public void PlayLineComplete(int count) {
    Play(count >= 3 ? lineJackpot : (count == 2 ? lineCombo : lineComplete));
  }

  public void PlayCounting() { StartLoop(countingLoop, counting); }
  public void StopCounting() { countingLoop.Stop(); }
  public void StartWildMusic() { StartLoop(wildLoop, wildMusic); }
  public void StopWildMusic() { wildLoop.Stop(); }
  public void StartCountdown() { StartLoop(countdownLoop, countdown); }
  public void StopCountdown() { countdownLoop.Stop(); }

  public void StopSounds() {
    effects.Stop();
  }

  private void StartLoop(AudioSource source, AudioClip clip) {
    source.clip = clip;
    source.loop = true;
    source.Play();
  }
}
