/*
 * Each test's constructor points PlayerPrefs at a new temporary file, captures console output and
 * errors, and boots engine and player with seed 7. Dispose undoes this and fails the test if
 * anything reached the error stream, so any logged error fails it. Console, environment variable
 * and engine are shared by the whole process, which is why the assembly runs tests one at a time.
 * The helpers find scene objects and build shapes from flat x, y lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// a fresh game for each test: engine, records file, seed, sounds and errors captured
public abstract class GameTest : IDisposable {
  /// <summary>
  /// GetTempFileName creates an empty file, which PlayerPrefs here reads as holding no keys.
  /// </summary>
  protected readonly string prefs = Path.GetTempFileName();
  readonly TextWriter stdout = Console.Out, stderr = Console.Error;
  protected readonly StringWriter Out = new StringWriter(), Err = new StringWriter();

  protected GameTest() {
    Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefs);
    Console.SetOut(Out);
    Console.SetError(Err);
    Boot();
  }

  /// <summary>
  /// Static so that a test can call it again partway through, starting a fresh run over the same
  /// records file.
  /// </summary>
  protected static void Boot() {
    Engine.Reset();
    UnityEngine.Random.InitState(7);
    Player.Boot();
  }

  public void Dispose() {
    Console.SetOut(stdout);
    Console.SetError(stderr);
    File.Delete(prefs);
    Assert.Equal("", Err.ToString());
  }

  protected static string Do(string command) => Player.Do(command);
  protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();
  protected static App App => Find<App>();
  protected static GameManager GM => Find<GameManager>();
  protected static GameBoard Board => Find<GameBoard>();
  protected static StagingArea Staging => Find<StagingArea>();

  protected static ShapeDefinition S(Cube.Type t, params int[] xy) => new ShapeDefinition(t, xy, false);
  protected static ShapeDefinition One(Cube.Type t = Cube.Type.Cherry) => S(t, 0, 0);
  /// <summary>
  /// For n = 2, Cells yields 0,0, 1,0, 0,1, 1,1, the 2×2 block at the origin.
  /// </summary>
  protected static ShapeDefinition Square(Cube.Type t, int n) => new ShapeDefinition(t, Cells((x, y) => x < n && y < n), true);
  protected static ShapeDefinition Wild() => new ShapeDefinition(Cube.Type.Wild, new[] { 0, 0 }, true);
  protected static void Stage(params ShapeDefinition[] shapes) => GM.SetStagingAreaShapes(shapes.ToList());

  // x, y pairs of the board cells that pass the test
  protected static int[] Cells(Func<int, int, bool> pick) =>
    Enumerable.Range(0, 64).Where(i => pick(i % 8, i / 8)).SelectMany(i => new[] { i % 8, i / 8 }).ToArray();
  /// <summary>
  /// The listed cells are board coordinates, since the shape goes in at origin 0, 0.
  /// </summary>
  protected static void Fill(params int[] xy) => Board.AddShape(S(Cube.Type.Cherry, xy), 0, 0, false);
  protected static List<(int, int)> Filled() => Board.GetBlocks().Select(b => b.coords).ToList();
  protected static int Preview(string held) => int.Parse(Regex.Match(held, @"score preview: (\d+)").Groups[1].Value);
  protected static bool HasWild() => Staging.GetShapes().Any(s => s.def.value == Cube.Type.Wild);
  /// <summary>
  /// Tells buttons apart by which power's button sprite they show.
  /// </summary>
  protected static PowerButton Button(Power.Type t) =>
    UnityEngine.Object.FindObjectsOfType<PowerButton>().First(b => b.powerGraphicEnabled.sprite == App.GetPower(t).button);
}
