// Stand-in for Unity's UnityEngine API: the frame loop, lifecycle, time and coroutines, driven from code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
  // Stand-in only: the frame driver for the host and the tests.
  public static class Engine {
    public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
    public static string SceneName { get; private set; }

    internal static readonly List<GameObject> objects = new List<GameObject>();
    internal static readonly List<Component> comps = new List<Component>();
    internal static readonly List<Object> doomed = new List<Object>();
    internal static readonly List<Coroutine> routines = new List<Coroutine>();
    internal static int building, frame;
    internal static string pending;
    static readonly List<MonoBehaviour> held = new List<MonoBehaviour>();
    static readonly Dictionary<Type, MethodInfo[]> hooks = new Dictionary<Type, MethodInfo[]>();
    /// <summary>
    /// Only these four messages are ever called; Unity also sends OnEnable, OnDisable, LateUpdate,
    /// FixedUpdate and others, none of which run here, not even on SetActive or a change of
    /// enabled.
    /// </summary>
    static readonly string[] hookNames = { "Awake", "Start", "Update", "OnDestroy" };

    // One frame: pending scene load, pending Starts, Updates, coroutines, end-of-frame destroys.
    public static void Tick(float dt = 1f / 60f) {
      frame++;
      Time.unscaledTime += dt;
      Time.deltaTime = dt * Time.timeScale;
      Time.time += Time.deltaTime;
      if(pending != null) Load();
      for(bool more = true; more;) {
        more = false;
        foreach(var b in Behaviours()) {
          if(b.awoken && !b.started && Live(b)) {
            b.started = more = true;
            Call(b, 1);
          }
        }
      }
      foreach(var b in Behaviours()) if(b.started && Live(b)) Call(b, 2);
      foreach(var co in routines.ToArray()) {
        if(co.done) continue;
        if(!co.owner || !co.owner.gameObject.activeInHierarchy) co.done = true;
        else if(Ready(co)) Step(co);
      }
      routines.RemoveAll(c => c.done);
      while(doomed.Count > 0) {
        var a = doomed.ToArray();
        doomed.Clear();
        foreach(var o in a) Kill(o);
      }
    }

    // Frames until that much unscaled time has passed.
    public static void Run(float seconds, float dt = 1f / 60f) {
      for(int n = (int)Math.Ceiling(seconds / dt - 1e-3); n > 0; n--) Tick(dt);
    }

    // Destroys everything (DontDestroyOnLoad ones too); the scene table is kept.
    public static void Reset() {
      foreach(var g in objects.ToArray()) if(g.transform.p is null) Kill(g);
      objects.Clear();
      comps.Clear();
      doomed.Clear();
      routines.Clear();
      held.Clear();
      building = frame = 0;
      pending = SceneName = null;
      Time.time = Time.deltaTime = Time.unscaledTime = 0;
      Time.timeScale = 1;
    }

    static void Load() {
      string name = pending;
      pending = null;
      foreach(var g in objects.ToArray()) if(g.transform.p is null && !g.keep) Kill(g);
      if(!Scenes.TryGetValue(name, out var build)) {
        Debug.LogError("Scene '" + name + "' is not in Engine.Scenes");
        return;
      }
      SceneName = name;
      building++;
      try {
        build();
      } catch(Exception e) {
        Debug.LogError(e);
      } finally {
        EndBuild();
      }
    }

    static List<MonoBehaviour> Behaviours() {
      var l = new List<MonoBehaviour>();
      foreach(var c in comps) if(c is MonoBehaviour b) l.Add(b);
      return l;
    }

    static bool Live(MonoBehaviour b) => !b.dead && b.enabled && b.gameObject.activeInHierarchy;

    // Awake, unless held back while a scene or a prefab copy is being built.
    internal static void Wake(Component c) {
      if(!(c is MonoBehaviour b) || b.awoken || b.dead) return;
      if(building > 0) {
        if(!b.held) {
          b.held = true;
          held.Add(b);
        }
      } else if(b.gameObject.activeInHierarchy) {
        b.awoken = true;
        Call(b, 0);
      }
    }

    internal static void EndBuild() {
      if(--building > 0) return;
      var a = held.ToArray();
      held.Clear();
      foreach(var b in a) {
        b.held = false;
        Wake(b);
      }
    }

    // After SetActive or SetParent: wake what became active, stop coroutines of what became inactive.
    internal static void Moved(GameObject g, bool was) {
      bool now = g.activeInHierarchy;
      if(now && !was) WakeTree(g);
      if(was && !now) foreach(var c in routines) if(!c.owner.gameObject.activeInHierarchy) c.done = true;
    }

    static void WakeTree(GameObject g) {
      foreach(var c in g.comps.ToArray()) Wake(c);
      foreach(var k in g.transform.kids.ToArray()) if(k.gameObject.activeSelf) WakeTree(k.gameObject);
    }

    static void Kill(Object o) {
      if(o.dead) return;
      if(o is GameObject g) {
        var all = new List<GameObject>();
        Gather(g, all);
        foreach(var x in all) foreach(var c in x.comps.ToArray()) Bye(c);
        g.transform.p?.kids.Remove(g.transform);
        foreach(var x in all) {
          x.dead = true;
          foreach(var c in x.comps) c.dead = true;
        }
        objects.RemoveAll(x => x.dead);
        comps.RemoveAll(c => c.dead);
      } else if(o is Component c) {
        // Destroying a Transform is silently skipped here; Unity refuses it as well but logs an
        // error.
        if(c is Transform) return;
        Bye(c);
        c.dead = true;
        c.gameObject.comps.Remove(c);
        comps.Remove(c);
      } else {
        o.dead = true;
      }
    }

    static void Bye(Component c) {
      if(c is MonoBehaviour b && b.awoken && !b.dead) Call(b, 3);
    }

    static void Gather(GameObject g, List<GameObject> all) {
      all.Add(g);
      foreach(var k in g.transform.kids) Gather(k.gameObject, all);
    }

    // Lifecycle methods are found by name on any access modifier; exceptions are logged.
    static void Call(MonoBehaviour b, int i) {
      var t = b.GetType();
      if(!hooks.TryGetValue(t, out var m)) {
        m = new MethodInfo[hookNames.Length];
        var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for(int j = 0; j < m.Length; j++) {
          for(var k = t; k != typeof(MonoBehaviour) && m[j] == null; k = k.BaseType) {
            m[j] = k.GetMethod(hookNames[j], flags, null, Type.EmptyTypes, null);
          }
        }
        hooks[t] = m;
      }
      if(m[i] == null) return;
      try {
        // Any hook that returns an IEnumerator is started as a coroutine here; Unity lets Start be
        // a coroutine but not Awake or Update.
        if(m[i].Invoke(b, null) is IEnumerator e) b.StartCoroutine(e);
      } catch(TargetInvocationException e) {
        Debug.LogError(e.InnerException);
      }
    }

    internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator e) {
      if(!owner.gameObject.activeInHierarchy) {
        Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
        return null;
      }
      var co = new Coroutine { e = e, owner = owner };
      routines.Add(co);
      Step(co);
      return co;
    }

    // Stops a coroutine and the nested ones it waits for.
    internal static void Halt(Coroutine c) {
      for(; c != null && !c.done; c = c.wait as Coroutine) c.done = true;
    }

    // Runs a coroutine to its next yield and records what it waits for.
    static void Step(Coroutine co) {
      object y;
      try {
        if(!co.e.MoveNext()) {
          End(co);
          return;
        }
        y = co.e.Current;
      } catch(Exception x) {
        Debug.LogError(x);
        End(co);
        return;
      }
      co.wait = y;
      co.frame = frame;
      if(y is WaitForSeconds w) {
        co.until = Time.time + w.seconds;
      } else if(y is IEnumerator n) {
        var child = new Coroutine { e = n, owner = co.owner, waiter = co };
        co.wait = child;
        routines.Add(child);
        Step(child);
      } else if(y is Coroutine c && !c.done) {
        c.waiter = co;
      }
    }

    // A coroutine that ends resumes the one waiting for it at once.
    static void End(Coroutine co) {
      co.done = true;
      var w = co.waiter;
      if(w != null && !w.done && w.wait == co && w.owner) Step(w);
    }

    // Checked from the frame after the yield on.
    static bool Ready(Coroutine co) {
      if(co.frame >= frame) return false;
      try {
        switch(co.wait) {
          case WaitForSeconds _: return Time.time >= co.until;
          case CustomYieldInstruction c: return !c.keepWaiting;
          case Coroutine c: return c.done;
          default: return true;
        }
      } catch(Exception e) {
        Debug.LogError(e);
        co.done = true;
        return false;
      }
    }
  }

  public static class Time {
    public static float deltaTime { get; internal set; }
    public static float time { get; internal set; }
    public static float unscaledTime { get; internal set; }
    public static float timeScale { get; set; } = 1f;
  }

  public sealed class Coroutine {
    internal IEnumerator e;
    internal MonoBehaviour owner;
    internal object wait;
    internal Coroutine waiter;
    internal float until;
    internal int frame;
    internal bool done;

    internal Coroutine() { }
  }

  public sealed class WaitForSeconds {
    internal readonly float seconds;

    public WaitForSeconds(float seconds) {
      this.seconds = seconds;
    }
  }

  public abstract class CustomYieldInstruction {
    public abstract bool keepWaiting { get; }
  }

  public sealed class WaitUntil : CustomYieldInstruction {
    readonly Func<bool> predicate;

    public WaitUntil(Func<bool> predicate) {
      this.predicate = predicate;
    }

    public override bool keepWaiting => !predicate();
  }
}

namespace UnityEngine.SceneManagement {
  public static class SceneManager {
    // Takes effect at the start of the next frame (see Engine.Tick).
    public static void LoadScene(string sceneName) {
      Engine.pending = sceneName;
    }
  }
}
