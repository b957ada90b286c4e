// Does the player's part: turns typed commands into the presses and drags that the scenes' buttons
// and shapes take, runs about a second of frames and prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Player {
  public const string Help = "commands: play, tutorial, drag SLOT COL ROW, power NAME, pause, quit, egg, continue, tap, submit, wait SECONDS";
  public const string Legend = "board: . blank, C cherry, G grapes, L clover, D diamond, A cards, 7 seven, W wild, "
    + "o held shape, * line it completes, + lit cell, # stone, $ gold";

  public static void Boot() {
    Scenes.BuildApp();
    Engine.Run(1f);
  }

  static T Find<T>() where T : UnityEngine.Object {
    return UnityEngine.Object.FindObjectOfType<T>();
  }

  // runs one command; a command that does not fit the screen changes nothing
  public static string Do(string line) {
    string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if(words.Length == 0) return "";
    string refusal = Act(words[0], words.Skip(1).ToArray(), out string note);
    if(refusal != null) return refusal;
    return note + Screen();
  }

  static string Act(string command, string[] args, out string note) {
    note = "";
    string scene = Engine.SceneName;
    MatchController match = Find<MatchController>();
    bool paused = match != null && match.pauseScreen.activeSelf;
    switch(command) {
      case "play" when scene == "Home":
        Find<HomeScreen>().OnClickPlay();
        break;
      case "tutorial" when scene == "Home":
        Find<HomeScreen>().OnClickTutorial();
        break;
      case "pause" when scene == "Game":
        match.Pause();
        break;
      case "egg" when scene == "Game":
        match.PlayEasterEgg();
        break;
      case "quit" when scene == "Game" && paused:
        match.QuitMatch();
        break;
      case "quit" when scene == "Tutorial":
        Find<InteractiveTutorial>().Quit();
        break;
      case "continue" when scene == "Tutorial":
        Find<InteractiveTutorial>().Continue();
        break;
      case "tap" when scene == "End":
        Find<EndScreen>().OnPointerDown(new PointerEventData());
        break;
      case "submit" when scene == "End":
        Find<EndScreen>().OnSubmitScore();
        break;
      case "power" when scene == "Game" && !paused && args.Length == 1:
        PowerButton button = PowerButtons().FirstOrDefault(b => b.Key.ToString().Equals(args[0], StringComparison.OrdinalIgnoreCase)).Value;
        if(button == null) return "no power button " + args[0] + "\n";
        button.OnClick();
        break;
      case "drag" when (scene == "Game" && !paused || scene == "Tutorial") && args.Length == 3:
        if(!int.TryParse(args[0], out int slot) || !int.TryParse(args[1], out int col) || !int.TryParse(args[2], out int row) || slot < 0 || slot > 2) {
          return "usage: drag SLOT COL ROW (slot 0-2)\n";
        }
        Shape shape = Find<StagingArea>().GetShape(slot);
        if(shape == null) return "slot " + slot + " is empty\n";
        if(!shape.enabled) return "the shapes can't be moved now\n";
        note = Drag(shape, col, row);
        break;
      case "wait" when args.Length == 1 && float.TryParse(args[0], out float seconds) && seconds >= 0:
        Engine.Run(seconds);
        return null;
      default:
        return "'" + string.Join(" ", new[] { command }.Concat(args)) + "' is not on the " + scene + " screen. " + Help + "\n";
    }
    Engine.Run(1f);
    return null;
  }

  // press the shape, move it so that its bottom-left cell lands on the board's cell (col, row), release
  static string Drag(Shape shape, int col, int row) {
    Vector2 press = shape.transform.position;
    shape.OnPointerDown(new PointerEventData { position = press });
    Engine.Tick();
    Vector3[] shapeCorners = new Vector3[4], boardCorners = new Vector3[4];
    shape.GetComponent<RectTransform>().GetWorldCorners(shapeCorners);
    Find<GameBoard>().blockContainer.GetComponent<RectTransform>().GetWorldCorners(boardCorners);
    float cell = (boardCorners[3].x - boardCorners[0].x) / 8;
    Vector2 pointer = new Vector2(
      press.x + boardCorners[0].x + col * cell - shapeCorners[0].x,
      press.y + boardCorners[0].y + row * cell - shapeCorners[0].y);
    shape.OnDrag(new PointerEventData { position = pointer });
    Engine.Tick();
    string held = "held over the board:\n" + Board() + Labels();
    shape.OnPointerUp(new PointerEventData { position = pointer });
    return held;
  }

  static Dictionary<Power.Type, PowerButton> PowerButtons() {
    Dictionary<Power.Type, PowerButton> buttons = new Dictionary<Power.Type, PowerButton>();
    App app = Find<App>();
    foreach(PowerButton button in UnityEngine.Object.FindObjectsOfType<PowerButton>()) {
      Power power = app.powers.FirstOrDefault(p => p.button == button.powerGraphicEnabled.sprite);
      if(power != null) buttons[power.type] = button;
    }
    return buttons;
  }

  static bool Visible(Component c) {
    if(!c.gameObject.activeInHierarchy) return false;
    for(Transform t = c.transform; t != null; t = t.parent) {
      CanvasGroup group = t.GetComponent<CanvasGroup>();
      if(group != null && group.alpha < 0.01f) return false;
    }
    Graphic graphic = c as Graphic;
    return graphic == null || graphic.color.a >= 0.01f;
  }

  public static string Screen() {
    StringBuilder s = new StringBuilder("== " + Engine.SceneName + " ==\n");
    foreach(Text text in UnityEngine.Object.FindObjectsOfType<Text>()) {
      if(Visible(text) && text.GetComponentInParent<PowerButton>() == null && text.GetComponentInParent<MatchSummaryLine>() == null) {
        s.Append(text.name + ": " + text.text + "\n");
      }
    }
    foreach(MatchSummaryLine line in UnityEngine.Object.FindObjectsOfType<MatchSummaryLine>()) {
      if(!Visible(line.wrapper)) continue;
      s.Append("  " + line.label.text + " " + line.score.text);
      if(line.block.sprite != null && line.block.transform.localScale.x > 0.01f) s.Append(" [" + line.block.sprite.name + "]");
      if(line.coin.sprite != null && line.coin.transform.localScale.x > 0.01f) s.Append(" [" + line.coin.sprite.name + "]");
      s.Append("\n");
    }
    Dictionary<Power.Type, PowerButton> buttons = PowerButtons();
    if(buttons.Count > 0) {
      s.Append("powers:");
      foreach(var pair in buttons) {
        PowerButton b = pair.Value;
        string state = b.backgroundDisabled.color.a > 0.5f ? " (spent)" : (b.powerGraphic.rotation.Equals(Quaternion.identity) ? "" : " (wiggling)");
        s.Append(" " + pair.Key + " " + b.counterLabel.text + state + ";");
      }
      s.Append("\n");
    }
    if(Find<GameBoard>() != null) s.Append(Board()).Append(Staged());
    return s.ToString();
  }

  static char Cell(Block block) {
    if(block.image.sprite != null && block.image.sprite.name == "stone") return '#';
    if(block.image.sprite != null && block.image.sprite.name == "gold") return '$';
    if(block.state == Block.State.Ghost) return 'o';
    if(block.state == Block.State.Full) return '*';
    if(block.state == Block.State.Hilite && block.type == Cube.Type.Blank) return '+';
    return Letter(block.type);
  }

  static char Letter(Cube.Type type) {
    return ".WCGLDA7"[(int)type];
  }

  static string Board() {
    GameBoard board = Find<GameBoard>();
    StringBuilder s = new StringBuilder();
    for(int row = 7; row >= 0; row--) {
      s.Append(row + " ");
      for(int col = 0; col < 8; col++) s.Append(Cell(board.GetBlock(col, row)));
      s.Append("\n");
    }
    return s.Append("  01234567\n").ToString();
  }

  // the score labels on screen: a held shape's preview, or points flying to the counter
  static string Labels() {
    List<string> values = new List<string>();
    foreach(ScoreValue label in UnityEngine.Object.FindObjectsOfType<ScoreValue>()) {
      string digits = "";
      foreach(Transform digit in label.transform) digits += digit.GetComponent<Image>().sprite.name.Substring(6);
      if(digits != "") values.Add(digits);
    }
    return values.Count > 0 ? "score preview: " + string.Join(", ", values) + "\n" : "";
  }

  static string Staged() {
    StagingArea staging = Find<StagingArea>();
    StringBuilder s = new StringBuilder();
    for(int i = 0; i < 3; i++) {
      Shape shape = staging.GetShape(i);
      s.Append("slot " + i + ": ");
      if(shape == null) {
        s.Append("-\n");
        continue;
      }
      List<string> rows = new List<string>();
      for(int y = shape.def.height - 1; y >= 0; y--) {
        char[] cells = new string('.', shape.def.width).ToCharArray();
        foreach(ShapeDefinition.Block b in shape.def.blocks) {
          if(b.y == y) cells[b.x] = Letter(shape.def.value);
        }
        rows.Add(new string(cells));
      }
      s.Append(shape.def.value + " " + string.Join("/", rows) + "\n");
    }
    return s.ToString();
  }
}
