// Stand-in for Unity's UnityEngine API: vectors, colours, rects, maths and random numbers.
using System;

namespace UnityEngine {
  public struct Vector2 {
    public float x, y;

    public Vector2(float x, float y) {
      this.x = x;
      this.y = y;
    }

    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
  }

  public struct Vector2Int {
    public int x, y;

    public Vector2Int(int x, int y) {
      this.x = x;
      this.y = y;
    }
  }

  public struct Vector3 {
    public float x, y, z;

    public Vector3(float x, float y, float z) {
      this.x = x;
      this.y = y;
      this.z = z;
    }
    public Vector3(float x, float y) : this(x, y, 0) { }

    public static Vector3 zero => new Vector3(0, 0, 0);
    public static Vector3 one => new Vector3(1, 1, 1);

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

    public override bool Equals(object o) => o is Vector3 v && v.x == x && v.y == y && v.z == z;
    public override int GetHashCode() => HashCode.Combine(x, y, z);
  }

  public struct Quaternion {
    public float x, y, z, w;

    public Quaternion(float x, float y, float z, float w) {
      this.x = x;
      this.y = y;
      this.z = z;
      this.w = w;
    }

    public static Quaternion identity => new Quaternion(0, 0, 0, 1);

    // Degrees, applied z, then x, then y (Unity's order).
    public static Quaternion Euler(float x, float y, float z) {
      float h = MathF.PI / 360f;
      float sx = MathF.Sin(x * h), cx = MathF.Cos(x * h), sy = MathF.Sin(y * h), cy = MathF.Cos(y * h);
      float sz = MathF.Sin(z * h), cz = MathF.Cos(z * h);
      return new Quaternion(cy * sx * cz + sy * cx * sz, sy * cx * cz - cy * sx * sz,
        cy * cx * sz - sy * sx * cz, cy * cx * cz + sy * sx * sz);
    }

    public override bool Equals(object o) => o is Quaternion q && q.x == x && q.y == y && q.z == z && q.w == w;
    public override int GetHashCode() => HashCode.Combine(x, y, z, w);
  }

  public struct Color {
    public float r, g, b, a;

    public Color(float r, float g, float b, float a) {
      this.r = r;
      this.g = g;
      this.b = b;
      this.a = a;
    }
    public Color(float r, float g, float b) : this(r, g, b, 1f) { }

    public static Color white => new Color(1, 1, 1, 1);
  }

  public struct Rect {
    public float x, y, width, height;

    public Rect(float x, float y, float width, float height) {
      this.x = x;
      this.y = y;
      this.width = width;
      this.height = height;
    }
  }

  public static class Mathf {
    public static readonly float Epsilon = float.Epsilon;

    public static int Min(int a, int b) => a < b ? a : b;
    public static float Min(float a, float b) => a < b ? a : b;
    public static int Max(int a, int b) => a > b ? a : b;
    public static float Max(float a, float b) => a > b ? a : b;
    public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
    public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    public static float Sqrt(float f) => MathF.Sqrt(f);
    public static float Pow(float f, float p) => MathF.Pow(f, p);
    public static int RoundToInt(float f) => (int)Math.Round(f);
    public static int FloorToInt(float f) => (int)Math.Floor(f);
    public static int CeilToInt(float f) => (int)Math.Ceiling(f);

    public static float PingPong(float t, float length) {
      float l2 = length * 2f;
      t = Clamp(t - MathF.Floor(t / l2) * l2, 0f, l2);
      return length - Math.Abs(t - length);
    }
  }

  // Backed by System.Random; InitState seeds it.
  public static class Random {
    /// <summary>
    /// Unity seeds its own generator rather than System.Random, so InitState with a given seed
    /// yields other numbers here than in Unity.
    /// </summary>
    static System.Random rng = new System.Random();

    /// <summary>
    /// Gives a multiple of 1/16777216 below 1, so it never returns 1; Unity's Random.value can
    /// return 1.
    /// </summary>
    public static float value => rng.Next(1 << 24) / 16777216f;
    public static int Range(int minInclusive, int maxExclusive) => maxExclusive > minInclusive ? rng.Next(minInclusive, maxExclusive) : minInclusive;
    public static void InitState(int seed) => rng = new System.Random(seed);
  }
}
