// Stand-in for DOTween (DG.Tweening): tweens and sequences played each frame by a small runner.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening.Core {
  public delegate T DOGetter<out T>();
  public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening {
  public delegate void TweenCallback();

  public abstract class Tween {
    internal static bool mute;
    internal Sequence parent;
    internal Object target;
    internal bool hasTarget, killed, complete, paused;
    internal float delay, elapsed;
    internal int loops = 1, done, generation;
    internal Ease ease = Ease.OutQuad;
    internal TweenCallback onKill;

    internal Tween() {
      DOTweenRunner.Add(this);
    }

    internal abstract float Duration { get; }
    internal float FullDuration { get { return delay + Duration * Math.Max(loops, 1); } }
    internal abstract void Goto(float t);
    internal virtual void LoopReset() { }

    internal virtual void Reset() {
      generation++;
      LoopReset();
      elapsed = 0;
      done = 0;
      complete = false;
    }

    internal bool Changed(int gen) {
      return killed || gen != generation;
    }

    internal void Advance(float dt) {
      if(killed || complete) return;
      int gen = generation;
      elapsed += dt;
      float d = Duration;
      while(true) {
        float t = elapsed - delay - done * d;
        if(t < 0) return;
        if(t < d) {
          Goto(t);
          return;
        }
        Goto(d);
        if(Changed(gen)) return;
        if(loops >= 0 && done + 1 >= Math.Max(loops, 1)) {
          complete = true;
          if(parent == null) Kill();
          return;
        }
        done++;
        LoopReset();
        if(d <= 0) return;
      }
    }

    internal virtual void Drop() {
      killed = true;
    }

    internal virtual void KillChildren() { }

    public void Kill(bool complete = false) {
      if(killed) return;
      if(complete) {
        Complete(true);
        if(killed) return;
      }
      killed = true;
      generation++;
      KillChildren();
      onKill?.Invoke();
    }

    public void Complete() {
      Complete(false);
    }

    public void Complete(bool withCallbacks) {
      if(killed || complete || (loops < 0 && parent == null)) return;
      bool m = mute;
      mute = !withCallbacks;
      Advance(float.MaxValue);
      mute = m;
    }

    public void Restart(bool includeDelay = true) {
      if(killed) return;
      Reset();
      elapsed = includeDelay ? 0 : delay;
      paused = false;
    }

    public void Rewind(bool includeDelay = true) {
      if(killed) return;
      Reset();
      elapsed = includeDelay ? 0 : delay;
      paused = true;
    }

    public bool IsPlaying() {
      return !killed && !complete && !paused;
    }

    public bool IsComplete() {
      return complete;
    }

    public CustomYieldInstruction WaitForCompletion() {
      return new TweenWait(this);
    }
  }

  public abstract class Tweener : Tween {
    internal float dur;
    internal bool started;

    internal override float Duration { get { return dur; } }
    internal abstract void Startup();
    internal abstract void Apply(float e);
    internal abstract void SetFrom(bool isRelative);

    internal bool TargetGone() {
      return hasTarget && target == null;
    }

    internal override void Goto(float t) {
      if(TargetGone()) {
        Kill();
        return;
      }
      if(!started) {
        started = true;
        Startup();
      }
      Apply(dur > 0 ? Easing.Eval(ease, t / dur) : 1);
    }

    internal override void LoopReset() {
      if(started && !TargetGone()) Apply(0);
    }
  }

  internal class Tw<T> : Tweener {
    Func<T> get;
    Action<T> set;
    Func<T, T, float, T> lerp;
    Func<T, T, T> add;
    T start, end;
    bool fromSet;

    internal Tw(Object target, Func<T> get, Action<T> set, T end, float dur, Func<T, T, float, T> lerp, Func<T, T, T> add) {
      this.target = target;
      hasTarget = target != null;
      this.get = get;
      this.set = set;
      this.end = end;
      this.dur = dur;
      this.lerp = lerp;
      this.add = add;
    }

    internal override void Startup() {
      if(!fromSet) start = get();
    }

    internal override void Apply(float e) {
      set(lerp(start, end, e));
    }

    internal override void SetFrom(bool isRelative) {
      if(killed || started || TargetGone()) return;
      T cur = get();
      start = isRelative ? add(cur, end) : end;
      end = cur;
      fromSet = true;
      set(start);
    }
  }

  public class Sequence : Tween {
    class Item {
      public float at;
      public Tween tween;
      public TweenCallback cb;
      public bool fired;
    }

    const float Eps = 1e-4f;
    List<Item> items = new List<Item>();
    float intervalEnd, lastAt;

    internal override float Duration {
      get {
        float d = intervalEnd;
        foreach(Item it in items) d = Math.Max(d, it.at + (it.tween != null ? it.tween.FullDuration : 0));
        return d;
      }
    }

    Sequence Add(float at, Tween t, TweenCallback cb) {
      if(killed) return this;
      if(t != null) {
        if(t.killed || t.parent != null || t == this) return this;
        t.parent = this;
        if(t.loops < 0) t.loops = 1;
      } else if(cb == null) {
        return this;
      }
      at = Math.Max(at, 0);
      int i = items.Count;
      while(i > 0 && items[i - 1].at > at) i--;
      items.Insert(i, new Item { at = at, tween = t, cb = cb });
      lastAt = at;
      return this;
    }

    public Sequence Append(Tween t) { return Add(Duration, t, null); }
    public Sequence Join(Tween t) { return Add(lastAt, t, null); }
    public Sequence Insert(float at, Tween t) { return Add(at, t, null); }
    public Sequence AppendCallback(TweenCallback cb) { return Add(Duration, null, cb); }
    public Sequence InsertCallback(float at, TweenCallback cb) { return Add(at, null, cb); }

    public Sequence AppendInterval(float interval) {
      if(killed) return this;
      lastAt = Duration;
      intervalEnd = lastAt + interval;
      return this;
    }

    /// <summary>
    /// Time maps straight onto the items, so an ease set on a Sequence has no effect here, whereas
    /// DOTween applies it to the Sequence's whole timeline.
    /// </summary>
    internal override void Goto(float t) {
      int gen = generation;
      for(int i = 0; i < items.Count; i++) {
        Item it = items[i];
        if(it.at > t + Eps) break;
        if(it.cb != null) {
          if(it.fired) continue;
          it.fired = true;
          if(!mute) it.cb();
        } else {
          Tween n = it.tween;
          if(n.killed || n.complete) continue;
          float local = t + Eps >= it.at + n.FullDuration ? float.MaxValue : t - it.at;
          n.Advance(local - n.elapsed);
        }
        if(Changed(gen)) return;
      }
    }

    internal override void LoopReset() {
      for(int i = items.Count - 1; i >= 0; i--) {
        items[i].fired = false;
        if(items[i].tween != null && !items[i].tween.killed) items[i].tween.Reset();
      }
    }

    internal override void KillChildren() {
      foreach(Item it in items.ToArray()) it.tween?.Kill();
    }

    internal override void Drop() {
      base.Drop();
      foreach(Item it in items) it.tween?.Drop();
    }
  }

  class TweenWait : CustomYieldInstruction {
    Tween t;

    public TweenWait(Tween t) {
      this.t = t;
    }

    public override bool keepWaiting { get { return !t.killed && !t.complete; } }
  }

  class DOTweenRunner : MonoBehaviour {
    static DOTweenRunner instance;
    internal List<Tween> tweens = new List<Tween>();

    internal static void Add(Tween t) {
      if(instance == null) {
        GameObject go = new GameObject("[DOTween]");
        Object.DontDestroyOnLoad(go);
        instance = go.AddComponent<DOTweenRunner>();
      }
      instance.tweens.Add(t);
    }

    internal static int KillTargets(params Object[] targets) {
      if(instance == null) return 0;
      int n = 0;
      foreach(Tween t in instance.tweens.ToArray()) {
        if(t.killed || t.parent != null || !Array.Exists(targets, o => ReferenceEquals(o, t.target))) continue;
        t.Kill();
        n++;
      }
      return n;
    }

    void Update() {
      float dt = Time.deltaTime;
      foreach(Tween t in tweens.ToArray()) {
        if(!t.killed && !t.paused && t.parent == null) t.Advance(dt);
      }
      tweens.RemoveAll(t => t.killed || t.parent != null);
    }

    void OnDestroy() {
      foreach(Tween t in tweens) t.Drop();
      tweens.Clear();
      if(instance == this) instance = null;
    }
  }
}
