/*
 * One kind of tile: its type, the points each of its blocks scores and its sprites. The sprite
 * shown is picked by the shared imageIndex, which MatchController steps each match.
 */
using UnityEngine;

[System.Serializable]
public class Cube {
  public enum Type {
    Blank,
    Wild,
    Cherry,
    Grapes,
    Clover,
    Diamond,
    Cards,
    Seven
  }

  public static int imageIndex;

  public Type type;
  public int pointValue;
  public Sprite[] images;

  public Sprite Image() {
    return images[imageIndex % images.Length];
  }
}
