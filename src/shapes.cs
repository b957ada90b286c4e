/*
 * Describes a shape as a set of block cells and derives its width and height from the furthest
 * block, while ShapeDropEvent carries the outcome of placing one. Each new ShapeDefinition takes
 * the next number from a shared static counter as its uid, including the copies that Rotate
 * builds.
 */
using System.Collections.Generic;

using UnityEngine;

public class ShapeDropEvent {
	public Cube.Type tile;
	public Vector3 worldPosition;
	public Vector2Int boardPosition;
	public ShapeDefinition shapeDefinition;
	public bool didScore;
	public int linesFilled;
	public int shapeScore;
	public int comboScore;
}

public class ShapeDefinition
{
	public class Block
	{
		public int x, y;

		public Block(int _x, int _y)
		{
			x = _x;
			y = _y;
		}
	}

	private static int uidCounter = 0;
	public readonly int uid;
	public int width, height; // number of cells on each side
	public Cube.Type value;
	public Block[] blocks; // these are the cube blocks that make up the shape.

	public bool isSquare; // used for rotation

	public ShapeDefinition(Cube.Type v, int[] blockCoordinates, bool square)
	{
		List<Block> tempBlocks = new List<Block>();
		// blockCoordinates is a flat list of x, y pairs, so {0,0, 1,0, 0,1} gives three blocks;
		// its length is expected to be even.
		for (int i = 0; i < blockCoordinates.Length; i += 2)
		{
			tempBlocks.Add(new Block(blockCoordinates[i], blockCoordinates[i + 1]));
		}

		value = v;
		InitBlocks(tempBlocks.ToArray());
		isSquare = square;
		uid = uidCounter++;
	}

	public ShapeDefinition(Cube.Type v, Block[] theBlocks, bool square)
	{
		value = v;
		InitBlocks(theBlocks);
		isSquare = square;
		uid = uidCounter++;
	}

	void InitBlocks(Block[] newBlocks) {
		foreach(var b in newBlocks) {
			// Width and height end up one past the largest x and y, so blocks at x 0 and 2 make a
			// width of 3.
			if(b.x + 1 > width) {
				width = b.x + 1;
			}

			if(b.y + 1 > height) {
				height = b.y + 1;
			}
		}

		blocks = newBlocks;
	}

	// note that square shapes should always return themselves, so we can detect rotation equivalency
	public static ShapeDefinition Rotate(ShapeDefinition s)
	{
		if (s.isSquare)
		{
			return s;
		}

		Block[] rblocks = new Block[s.blocks.Length];

		for (int i = 0; i < s.blocks.Length; i++)
		{
			// Rotation maps (x, y) to (y, width - 1 - x); in a shape 3 wide, the block at (0, 0)
			// moves to (0, 2), and the new definition recomputes its width and height from these
			// blocks.
			rblocks[i] = new Block(s.blocks[i].y, s.width - s.blocks[i].x - 1);
		}

		return new ShapeDefinition(s.value, rblocks, s.isSquare);
	}
};
