/*
 * Holds one power's type, button sprites, sound and whether it prevents a game over.
 */
using UnityEngine;

[System.Serializable]
public class Power {
	public enum Type {
		Sevens,
		Ones,
		Skip,
		Rotate
	}

	public Type type;

	public Sprite button;
	public Sprite grayButton;
	public AudioClip sound;
	public bool preventsGameOver;
}
