// Stand-in for Unity's UnityEngine API: transforms (positions and scales; rotation is only stored).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
  /// <summary>
  /// Derives world position and lossyScale by walking up the parents. In Unity, parent rotations
  /// would also change both values, and these sums leave them out.
  /// </summary>
  public class Transform : Component, IEnumerable {
    internal Transform p;
    internal readonly List<Transform> kids = new List<Transform>();

    public Vector3 localPosition { get; set; }
    public Vector3 localScale { get; set; } = Vector3.one;
    public Quaternion rotation { get; set; } = Quaternion.identity;

    public Transform parent { get => p; set => SetParent(value); }
    public Transform root => p is null ? this : p.root;

    // A snapshot, since callers destroy or move children while looping.
    public IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();

    public Vector3 lossyScale => p is null ? localScale : Mul(p.lossyScale, localScale);

    // World = parent's world position + parent's lossyScale × local (no rotation).
    public Vector3 position {
      get => p is null ? localPosition : p.position + Mul(p.lossyScale, localPosition);
      set => localPosition = p is null ? value : Div(value - p.position, p.lossyScale);
    }

    public void SetParent(Transform parent, bool worldPositionStays = true) {
      if(ReferenceEquals(parent, p)) return;
      var g = gameObject;
      bool was = g.activeInHierarchy;
      Vector3 pos = position, scale = lossyScale;
      p?.kids.Remove(this);
      p = parent;
      p?.kids.Add(this);
      if(worldPositionStays) {
        position = pos;
        localScale = p is null ? scale : Div(scale, p.lossyScale);
      }
      Engine.Moved(g, was);
    }

    static Vector3 Mul(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(D(a.x, b.x), D(a.y, b.y), D(a.z, b.z));
    static float D(float a, float b) => b == 0 ? 0 : a / b;
  }

  public class RectTransform : Transform {
    public Vector2 sizeDelta { get; set; }
    public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

    public Vector2 anchoredPosition {
      get => localPosition;
      set => localPosition = new Vector3(value.x, value.y, localPosition.z);
    }

    /// <summary>
    /// Unity's rect also adds the anchor span times the parent's size; this one uses sizeDelta and
    /// pivot alone.
    /// </summary>
    public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

    // Bottom-left, top-left, top-right, bottom-right.
    public void GetWorldCorners(Vector3[] fourCornersArray) {
      Rect r = rect;
      Vector3 o = position, s = lossyScale;
      float x0 = r.x * s.x, y0 = r.y * s.y, x1 = (r.x + r.width) * s.x, y1 = (r.y + r.height) * s.y;
      fourCornersArray[0] = o + new Vector3(x0, y0);
      fourCornersArray[1] = o + new Vector3(x0, y1);
      fourCornersArray[2] = o + new Vector3(x1, y1);
      fourCornersArray[3] = o + new Vector3(x1, y0);
    }
  }
}
