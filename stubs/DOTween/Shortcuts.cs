// Stand-in for DOTween (DG.Tweening): DOTween.To/Sequence, eases, settings and the DO* shortcuts.
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening.Core;
using Object = UnityEngine.Object;

namespace DG.Tweening {
  public enum Ease { Linear, OutQuad, OutBack, OutBounce, OutCubic, InOutCirc }
  public enum PathType { Linear, CatmullRom }
  public enum PathMode { Full3D }

  static class Easing {
    internal static float Eval(Ease ease, float x) {
      x = Math.Clamp(x, 0f, 1f);
      float y = 1 - x;
      switch(ease) {
        case Ease.Linear: return x;
        case Ease.OutCubic: return 1 - y * y * y;
        case Ease.OutBack: return 1 + 2.70158f * (x - 1) * (x - 1) * (x - 1) + 1.70158f * (x - 1) * (x - 1);
        case Ease.InOutCirc:
          if(x < 0.5f) return (1 - MathF.Sqrt(1 - 4 * x * x)) / 2;
          return (MathF.Sqrt(1 - 4 * y * y) + 1) / 2;
        case Ease.OutBounce:
          if(x < 1 / 2.75f) return 7.5625f * x * x;
          if(x < 2 / 2.75f) { x -= 1.5f / 2.75f; return 7.5625f * x * x + 0.75f; }
          if(x < 2.5f / 2.75f) { x -= 2.25f / 2.75f; return 7.5625f * x * x + 0.9375f; }
          x -= 2.625f / 2.75f;
          return 7.5625f * x * x + 0.984375f;
        default: return 1 - y * y;
      }
    }
  }

  public static class DOTween {
    public static Sequence Sequence() {
      return new Sequence();
    }

    public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration) {
      return new Tw<int>(null, () => getter(), v => setter(v), endValue, duration,
        (a, b, e) => (int)MathF.Round(a + (b - a) * e), (a, b) => a + b);
    }
  }

  public static class TweenSettingsExtensions {
    public static T SetEase<T>(this T t, Ease ease) where T : Tween {
      if(!t.killed) t.ease = ease;
      return t;
    }

    public static T SetDelay<T>(this T t, float delay) where T : Tween {
      if(!t.killed) t.delay = delay;
      return t;
    }

    /// <summary>
    /// Takes no loop type, so loops always restart from the beginning, and it still applies after
    /// the tween has started, whereas DOTween's SetLoops has no effect once a tween has started.
    /// </summary>
    public static T SetLoops<T>(this T t, int loops) where T : Tween {
      if(!t.killed) t.loops = t.parent != null && loops < 0 ? 1 : loops;
      return t;
    }

    public static T OnKill<T>(this T t, TweenCallback action) where T : Tween {
      if(!t.killed) t.onKill = action;
      return t;
    }

    public static T From<T>(this T t, bool isRelative = false) where T : Tweener {
      t.SetFrom(isRelative);
      return t;
    }
  }

  public static class ShortcutExtensions {
    static Tweener F(Object target, Func<float> get, Action<float> set, float end, float d) {
      return new Tw<float>(target, get, set, end, d, (a, b, e) => a + (b - a) * e, (a, b) => a + b);
    }

    static Tweener V(Object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float d, Func<Vector3, Vector3, float, Vector3> lerp = null) {
      return new Tw<Vector3>(target, get, set, end, d, lerp ?? ((a, b, e) => a + (b - a) * e), (a, b) => a + b);
    }

    public static Tweener DOFade(this Graphic g, float end, float d) {
      return F(g, () => g.color.a, v => { Color c = g.color; c.a = v; g.color = c; }, end, d);
    }

    public static Tweener DOFade(this CanvasGroup g, float end, float d) {
      return F(g, () => g.alpha, v => g.alpha = v, end, d);
    }

    public static Tweener DOColor(this Graphic g, Color end, float d) {
      return new Tw<Color>(g, () => g.color, v => g.color = v, end, d,
        (a, b, e) => new Color(a.r + (b.r - a.r) * e, a.g + (b.g - a.g) * e, a.b + (b.b - a.b) * e, a.a + (b.a - a.a) * e),
        (a, b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a));
    }

    public static Tweener DOScale(this Transform t, float end, float d) {
      return t.DOScale(new Vector3(end, end, end), d);
    }

    public static Tweener DOScale(this Transform t, Vector3 end, float d) {
      return V(t, () => t.localScale, v => t.localScale = v, end, d);
    }

    public static Tweener DOMove(this Transform t, Vector3 end, float d) {
      return V(t, () => t.position, v => t.position = v, end, d);
    }

    public static Tweener DOLocalMove(this Transform t, Vector3 end, float d) {
      return V(t, () => t.localPosition, v => t.localPosition = v, end, d);
    }

    public static Tweener DOLocalMoveX(this Transform t, float end, float d) {
      return F(t, () => t.localPosition.x, v => { Vector3 p = t.localPosition; p.x = v; t.localPosition = p; }, end, d);
    }

    public static Tweener DOAnchorPosY(this RectTransform t, float end, float d) {
      return F(t, () => t.anchoredPosition.y, v => { Vector2 p = t.anchoredPosition; p.y = v; t.anchoredPosition = p; }, end, d);
    }

    // Plain piecewise-linear path from the start position through the points, at even speed.
    public static Tweener DOPath(this Transform t, Vector3[] path, float d, PathType type, PathMode mode, int resolution) {
      // The type, mode and resolution arguments are ignored, so a CatmullRom path is walked as
      // straight segments here, whereas DOTween curves it through the points.
      return V(t, () => t.position, v => t.position = v, path[path.Length - 1], d, (a, b, e) => {
        float total = 0;
        Vector3 p = a;
        foreach(Vector3 q in path) { total += Length(q - p); p = q; }
        float left = e * total;
        p = a;
        foreach(Vector3 q in path) {
          float len = Length(q - p);
          if(left <= len && len > 0) return p + (q - p) * (left / len);
          left -= len;
          p = q;
        }
        return p;
      });
    }

    // Swings vibrato times about the start, dying away, and ends where it began.
    public static Tweener DOPunchScale(this Transform t, Vector3 punch, float d, int vibrato, float elasticity) {
      return V(t, () => t.localScale, v => t.localScale = v, punch, d, (a, b, e) => {
        float s = MathF.Sin(e * MathF.PI * Math.Max(vibrato, 1));
        return a + b * (s * (1 - e) * (s < 0 ? elasticity : 1));
      }).SetEase(Ease.Linear);
    }

    /// <summary>
    /// Also kills tweens whose target is the component's GameObject or Transform, and takes no
    /// complete argument; DOTween's DOKill kills only the tweens targeting the component itself and
    /// can complete them first.
    /// </summary>
    public static int DOKill(this Component c) {
      return DOTweenRunner.KillTargets(c, c.gameObject, c.transform);
    }

    static float Length(Vector3 v) {
      return MathF.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
    }
  }
}
