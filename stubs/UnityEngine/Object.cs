// Stand-in for Unity's UnityEngine API: objects and components (no engine here).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
  public class Object {
    string n;
    internal bool dead;

    public virtual string name { get => n; set => n = value; }

    // Unity's null semantics: a destroyed object compares equal to null.
    public static bool operator ==(Object a, Object b) {
      if(a is null) return b is null || b.dead;
      if(b is null) return a.dead;
      return ReferenceEquals(a, b);
    }
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => !(o is null) && !o.dead;

    public static GameObject Instantiate(GameObject original) => Copy(original, null, false);
    public static GameObject Instantiate(GameObject original, Transform parent) => Copy(original, parent, false);
    public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays) => Copy(original, parent, worldPositionStays);
    public static T Instantiate<T>(T original) where T : Object {
      if(original is GameObject g) return (T)(Object)Copy(g, null, false);
      throw new NotSupportedException("only prefabs made by GameObject.Prefab can be instantiated");
    }

    /// <summary>
    /// Only objects made by GameObject.Prefab can be copied; Unity's Instantiate clones any object,
    /// including scene GameObjects and components, and copies their current state instead of
    /// rebuilding it.
    /// </summary>
    static GameObject Copy(GameObject o, Transform parent, bool stays) {
      if(o.build == null) throw new NotSupportedException("only prefabs made by GameObject.Prefab can be instantiated");
      Engine.building++;
      try {
        var g = new GameObject(o.name + "(Clone)");
        o.build(g);
        if(parent != null) g.transform.SetParent(parent, stays);
        return g;
      } finally {
        Engine.EndBuild();
      }
    }

    // Takes effect at the end of the frame.
    public static void Destroy(Object obj) {
      if(!(obj is null)) Engine.doomed.Add(obj);
    }

    public static void DontDestroyOnLoad(Object target) {
      var g = target as GameObject ?? (target as Component)?.gameObject;
      if(!(g is null)) g.transform.root.gameObject.keep = true;
    }

    public static T FindObjectOfType<T>() where T : Object {
      foreach(var c in Engine.comps) if(c is T t && c.gameObject.activeInHierarchy) return t;
      return null;
    }

    public static T[] FindObjectsOfType<T>() where T : Object {
      var l = new List<T>();
      foreach(var c in Engine.comps) if(c is T t && c.gameObject.activeInHierarchy) l.Add(t);
      return l.ToArray();
    }
  }

  public class GameObject : Object {
    internal readonly List<Component> comps = new List<Component>();
    internal Action<GameObject> build;
    internal bool keep, template;

    public GameObject() : this("New Game Object") { }
    public GameObject(string name) : this(name, false) { }
    GameObject(string name, bool template) {
      this.name = name;
      this.template = template;
      if(!template) Engine.objects.Add(this);
      Attach(transform = new Transform());
    }

    // Stand-in only: a prefab made from code. It is in no scene; Instantiate runs build on each
    // fresh copy, with Awake held back until it is done.
    public static GameObject Prefab(string name, Action<GameObject> build) {
      return new GameObject(name, true) { build = build };
    }

    public Transform transform { get; private set; }
    public bool activeSelf { get; private set; } = true;
    public bool activeInHierarchy => activeSelf && !template && (transform.p is null || transform.p.gameObject.activeInHierarchy);

    public void SetActive(bool value) {
      if(value == activeSelf) return;
      bool was = activeInHierarchy;
      activeSelf = value;
      Engine.Moved(this, was);
    }

    public T AddComponent<T>() where T : Component {
      if(typeof(T) == typeof(RectTransform)) return (T)(Component)ToRect();
      var c = (T)Activator.CreateInstance(typeof(T), true);
      Attach(c);
      Engine.Wake(c);
      return c;
    }

    void Attach(Component c) {
      c.gameObject = this;
      comps.Add(c);
      if(!template) Engine.comps.Add(c);
    }

    // The Transform becomes a RectTransform in place: same parent, children and local values.
    RectTransform ToRect() {
      if(transform is RectTransform r) return r;
      var t = transform;
      r = new RectTransform { gameObject = this, p = t.p, localPosition = t.localPosition, localScale = t.localScale, rotation = t.rotation };
      r.kids.AddRange(t.kids);
      foreach(var k in r.kids) k.p = r;
      if(!(t.p is null)) t.p.kids[t.p.kids.IndexOf(t)] = r;
      comps[0] = r;
      int i = Engine.comps.IndexOf(t);
      if(i >= 0) Engine.comps[i] = r;
      t.dead = true;
      transform = r;
      return r;
    }

    public T GetComponent<T>() {
      foreach(var c in comps) if(c is T t) return t;
      return default;
    }

    public T GetComponentInChildren<T>(bool includeInactive = false) {
      var a = GetComponentsInChildren<T>(includeInactive);
      return a.Length > 0 ? a[0] : default;
    }

    // Self first, then children depth-first.
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
      var l = new List<T>();
      if(includeInactive || activeInHierarchy) Collect(l, includeInactive);
      return l.ToArray();
    }

    void Collect<T>(List<T> l, bool all) {
      foreach(var c in comps) if(c is T t) l.Add(t);
      foreach(var k in transform.kids) if(all || k.gameObject.activeSelf) k.gameObject.Collect(l, all);
    }

    /// <summary>
    /// Returns a match on any ancestor, active or not; Unity's GetComponentInParent passes over
    /// inactive GameObjects unless asked to include them.
    /// </summary>
    public T GetComponentInParent<T>() {
      for(var t = transform; !(t is null); t = t.p) {
        var c = t.gameObject.GetComponent<T>();
        if(c != null) return c;
      }
      return default;
    }
  }

  public class Component : Object {
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }

    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
  }

  public class Behaviour : Component {
    public bool enabled { get; set; } = true;
  }

  public class MonoBehaviour : Behaviour {
    internal bool awoken, started, held;

    public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartRoutine(this, routine);
    public void StopCoroutine(Coroutine routine) => Engine.Halt(routine);

    // Nothing in this stand-in schedules Invokes, so there is nothing to cancel.
    public void CancelInvoke(string methodName) { }
  }
}
