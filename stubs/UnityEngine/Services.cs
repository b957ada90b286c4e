// Stand-in for Unity's UnityEngine API: sound, logging, JSON, PlayerPrefs and Social, all plain.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine {
  public class AudioClip : Object {
    public AudioClip(string name) {
      this.name = name;
    }
  }

  // Prints what it plays or stops. Clips have no length here: Play counts as playing until Stop.
  public class AudioSource : Behaviour {
    string playing;

    public AudioClip clip { get; set; }
    public bool loop { get; set; }

    public void Play() {
      if(clip is null) return;
      playing = clip.name;
      Console.WriteLine("♪ " + playing + (loop ? " (loop)" : ""));
    }

    public void Stop() {
      if(playing == null) return;
      Console.WriteLine("■ " + playing);
      playing = null;
    }

    public void PlayOneShot(AudioClip clip) {
      if(!(clip is null)) Console.WriteLine("♪ " + clip.name);
    }
  }

  public static class Debug {
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
  }

  public static class JsonUtility {
    static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

    public static string ToJson(object obj) => obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), options);
  }

  // Kept in a text file, one key a line: kind, key and value, tab-separated. The path is
  // $PLAYERPREFS_FILE if set (read again on each call), else a file in the application-data folder.
  public static class PlayerPrefs {
    static readonly Dictionary<string, object> values = new Dictionary<string, object>();
    static string loaded;

    public static int GetInt(string key, int defaultValue = 0) => Load().TryGetValue(key, out var v) && v is int i ? i : defaultValue;
    public static string GetString(string key, string defaultValue = "") => Load().TryGetValue(key, out var v) && v is string s ? s : defaultValue;
    public static void SetInt(string key, int value) => Set(key, value);
    public static void SetString(string key, string value) => Set(key, value ?? "");

    static string PathNow() {
      var p = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE");
      if(!string.IsNullOrEmpty(p)) return p;
      return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "UnityStandIn", "playerprefs.txt");
    }

    static Dictionary<string, object> Load() {
      var path = PathNow();
      if(path == loaded) return values;
      loaded = path;
      values.Clear();
      if(!File.Exists(path)) return values;
      foreach(var line in File.ReadAllLines(path)) {
        var f = line.Split('\t');
        if(f.Length != 3) continue;
        if(f[0] == "i" && int.TryParse(f[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) values[Unescape(f[1])] = i;
        else if(f[0] == "s") values[Unescape(f[1])] = Unescape(f[2]);
      }
      return values;
    }

    static void Set(string key, object value) {
      Load()[key] = value;
      Write();
    }

    static void Write() {
      Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(loaded)));
      var lines = new List<string>();
      foreach(var kv in values) {
        string v = kv.Value is int i ? i.ToString(CultureInfo.InvariantCulture) : Escape((string)kv.Value);
        lines.Add((kv.Value is int ? "i\t" : "s\t") + Escape(kv.Key) + "\t" + v);
      }
      File.WriteAllLines(loaded, lines);
    }

    // Keys and strings are written as JSON strings, so tabs and line breaks are escaped.
    static string Escape(string s) => JsonSerializer.Serialize(s);
    static string Unescape(string s) => JsonSerializer.Deserialize<string>(s);
  }

  public static class Social {
    public static void ReportScore(long score, string board, Action<bool> callback) {
      Console.WriteLine("Score " + score + " reported to " + board);
      callback?.Invoke(true);
    }
  }
}
