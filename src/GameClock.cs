/*
 * Counts a time limit down in a text label, advancing only while running, and stops itself once
 * the remaining time goes below zero. Setup stores the limit, Begin starts counting, Pause and
 * Resume switch both the status and the global time scale, and TimeRemaining works its value out
 * from the status.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;

public class GameClock : MonoBehaviour
{
  public enum State
  {
    NotStarted, Running, Paused, Stopped
  };

  public Text timerLabel;

  public int TimeElapsed { get; private set; }
  public State Status { get; private set; }

  private int timeLimit;
  private float elapsed;

  public void Awake()
  {
    Status = State.NotStarted;
  }

  public void Setup(int limit)
  {
    timeLimit = limit;
    Status = State.NotStarted;
    UpdateLabel();
  }

  void Update()
  {
    if (Status == State.Running)
    {
      elapsed += Time.deltaTime;
      UpdateLabel();
      if (TimeRemaining() < 0)
      {
        Stop();
      }
    }
  }

  public void Begin()
  {
    Status = State.Running;
  }

  public void Pause()
  {
    if (Status == State.Running)
    {
      Status = State.Paused;
      // Zeroing the global time scale freezes every scaled timer and tween in the scene, not only
      // this clock; Resume sets it back to 1.
      Time.timeScale = 0;
    }
  }

  public void Resume()
  {
    if (Status == State.Paused)
    {
      Status = State.Running;
      Time.timeScale = 1;
    }
  }

  public void Stop()
  {
    Status = State.Stopped;
  }

  public float TimeRemaining()
  {
    switch (Status)
    {
      case State.NotStarted:
        return timeLimit;
      case State.Running:
      case State.Paused:
        // The extra second keeps the full limit on screen at first: with a limit of 60 and 0.5 s
        // elapsed this gives 60.5, shown as 1:00, and Stop only fires once elapsed passes 61.
        return timeLimit + 1 - elapsed;
      case State.Stopped:
        return 0;
    }
    return 0;
  }

  private void UpdateLabel()
  {
    // The clamp keeps the last frame before stopping at 0:00 instead of a negative time.
    float remaining = Mathf.Max(0, TimeRemaining());
    int minutes = Mathf.FloorToInt(remaining / 60.0f);
    int seconds = ((int)remaining) % 60;
    timerLabel.text = minutes + ":" + seconds.ToString("00");
  }
}
