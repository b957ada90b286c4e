/*
 * Lives across scenes: holds the game's data (tiles, powers, match parameters), the sounds and
 * the current match's stats, and moves between the Home, Game, Tutorial and End scenes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class App : MonoBehaviour {
  public enum TutorialNext { Home };

  [System.Serializable]
  public class MatchParamCollection {
    public int matchTime = 120;
    public List<(Power.Type, int)> powers = new List<(Power.Type, int)> {
      (Power.Type.Sevens, 1), (Power.Type.Ones, 2), (Power.Type.Skip, 2), (Power.Type.Rotate, 3)
    };
    public int wildTileLevelMin = 3;
    public int wildTileLimit = -1; // below 0: no limit
    public float wildTileChanceMin = 0.1f;
    public float wildTileChanceMax = 0.5f;
    public float wildTileChanceIncrement = 0.1f;
  }

  public MatchParamCollection MatchParams = new MatchParamCollection();
  public MatchStats matchStats;
  public GameObject scoreLabelPrefab, comboPrefab;
  public string leaderboard = "highscores";

  // a wild tile's pointValue is what each tile it clears scores
  public Cube[] cubes = {
    new Cube { type = Cube.Type.Blank, pointValue = 0 },
    new Cube { type = Cube.Type.Wild, pointValue = 50 },
    new Cube { type = Cube.Type.Cherry, pointValue = 10 },
    new Cube { type = Cube.Type.Grapes, pointValue = 20 },
    new Cube { type = Cube.Type.Clover, pointValue = 30 },
    new Cube { type = Cube.Type.Diamond, pointValue = 40 },
    new Cube { type = Cube.Type.Cards, pointValue = 50 },
    new Cube { type = Cube.Type.Seven, pointValue = 70 }
  };

  public Power[] powers = {
    new Power { type = Power.Type.Sevens },
    new Power { type = Power.Type.Ones, preventsGameOver = true },
    new Power { type = Power.Type.Skip, preventsGameOver = true },
    new Power { type = Power.Type.Rotate }
  };

  private TutorialNext tutorialNext;

  public Sfx Sfx {
    get { return GetComponent<Sfx>(); }
  }

  void Awake() {
    DontDestroyOnLoad(gameObject);
  }

  void Start() {
    SceneManager.LoadScene("Home");
  }

  public Cube GetCube(Cube.Type type) {
    return System.Array.Find(cubes, c => c.type == type);
  }

  public Power GetPower(Power.Type type) {
    return System.Array.Find(powers, p => p.type == type);
  }

  public float Random() {
    return UnityEngine.Random.value;
  }

  // both ends included
  public int RandomInRange(int min, int max) {
    return UnityEngine.Random.Range(min, max + 1);
  }

  public void PlayGame() {
    matchStats = new MatchStats();
    SceneManager.LoadScene("Game");
  }

  public void PlayTutorial(TutorialNext next) {
    tutorialNext = next;
    SceneManager.LoadScene("Tutorial");
  }

  public void FinishTutorial() {
    SceneManager.LoadScene(tutorialNext.ToString());
  }

  public void EndMatch(int score) {
    matchStats.Finish(score);
    SceneManager.LoadScene("End");
  }

  public void SubmitScore() {
    Social.ReportScore(matchStats.score, leaderboard, success => SceneManager.LoadScene("Home"));
  }
}
