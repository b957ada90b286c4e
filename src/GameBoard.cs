/*
 * Runs an 8×8 block-placement board: values holds each cell's type and blocks holds the matching
 * visuals, indexed row * 8 + column with row 0 at the bottom. A dragged shape gets a Ghost from
 * CreateGhost. MoveGhost snaps the ghost to a cell, checks the fit, and predicts completed lines
 * and score, and UpdateBlocks repaints every block from values, highlights and ghosts.
 * TryToApplyGhost removes the ghost and, if it fitted, calls AddShape, which writes cells, clears
 * lines or wild crosses, scores through GameManager and plays DOTween effects. Setup must run
 * first, because it creates the arrays every other method indexes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MoreMountains.NiceVibrations;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;


public class GameBoard : MonoBehaviour {
	public GameObject blockContainer;
	public GameObject wildTileContainer;
	public Image background;
	public GameObject blockPrefab;

	/// <summary>
	/// Cells drawn as Hilite beneath any ghosts; may be the very list instance stored in
	/// whitelistBlocks.
	/// </summary>
	private List<int> hiliteBlocks = new List<int>();
	/// <summary>
	/// When non-empty, a ghost fits only if every covered cell is listed; empty means no
	/// restriction. WillShapesFit ignores it.
	/// </summary>
	private List<int> whitelistBlocks = new List<int>();
	/// <summary>
	/// One ghost per dragged shape; ghostOrder holds the same ghosts with the most recently changed
	/// last, so it paints over the others.
	/// </summary>
	private Dictionary<Shape, Ghost> ghosts = new Dictionary<Shape, Ghost>();
	private List<Ghost> ghostOrder = new List<Ghost>();
	

	public enum OpeningAnimation {
		None,
		Ripple
	}


	// PRIVATE VARIABLES //
	private App app;
	
	/// <summary>
	/// values is what fit and line checks read; blocks show it only once UpdateBlocks or an
	/// explosion pushes it to them.
	/// </summary>
	private Block[] blocks;
	private Cube.Type[] values;

	private int blockSize;

	/// <summary>
	/// Effect of the last AddShape; its OnKill clears this field.
	/// </summary>
	private Sequence currentBlocksAnimation;
	private Sequence ghostWildTiles;

	private GameManager GM;



	
	void Awake()
	{
		app = FindObjectOfType<App>();
		GM = FindObjectOfType<GameManager>();
	}

	/// <summary>
	/// Cell size is container width / 8, truncated to int. Blocks start at scale zero: Ripple grows
	/// them through the returned sequence, otherwise they are set to full size and null is
	/// returned.
	/// </summary>
	public Sequence Setup(OpeningAnimation animation = OpeningAnimation.Ripple)
	{
        blockSize = (int) blockContainer.GetComponent<RectTransform>().rect.width / 8;

		background.color = new Color(0x5c / 255f, 0x53 / 255f, 0x4c / 255f, 0f);
		
		blocks = new Block[64];
		values = new Cube.Type[64];
		
		for (var i = 0; i < 64; i++)
		{
			var blockObject = Instantiate(blockPrefab);

			var rt = blockObject.GetComponent<RectTransform>();

			// Index 10 lands at column 2, row 1; adding the pivot makes the block cover its cell,
			// e.g. a 0.5 pivot sits at the cell centre.
			blockObject.transform.localPosition = new Vector2(
				((i % 8) + rt.pivot.x) * blockSize,
				((i / 8) + rt.pivot.y) * blockSize
			);

			blockObject.transform.localScale = Vector3.zero;
			
			// worldPositionStays false keeps the local position and zero scale just assigned.
			blockObject.transform.SetParent(blockContainer.transform, false);
			blocks[i] = blockObject.GetComponent<Block>();
			blocks[i].Setup(Cube.Type.Blank, Block.State.Normal);

			values[i] = Cube.Type.Blank;

		}


		if (animation == OpeningAnimation.Ripple)
		{
			return AnimateOpenRipple();
		}
		else
		{
			foreach (var b in blocks)
			{
				b.transform.localScale = Vector3.one;
			}
		}
		
		return null;
	} 

	/// <summary>
	/// World-space centre of a width×height area whose bottom-left cell is (col, row), using the
	/// container's bottom-left and bottom-right world corners. With 10-unit cells, col 2 and width
	/// 2 give 20 + 10 = 30 from the left edge. Col or row -1 and 8 give points just off the board.
	/// </summary>
	public Vector3 GetWorldCoordinates(int col, int row, int width=1, int height=1)
	{
		Vector3[] corners = new Vector3[4];
		blockContainer.GetComponent<RectTransform>().GetWorldCorners(corners);
		
		float horizontal = corners[3].x - corners[0].x;
		float bs = horizontal / 8;

		Vector3 pos = corners[0];

		pos.x += col * bs + width * bs / 2f;
		pos.y += row * bs + height * bs / 2f;
		pos.z = 0;

		return pos;
	}

	public void SetHiliteBlocks(int[] indexes)
	{
		hiliteBlocks = new List<int>(indexes);
		UpdateBlocks();
	}

	/// <summary>
	/// With alsoHilite both fields share one list.
	/// </summary>
	public void SetWhitelistBlocks(int[] indexes, bool alsoHilite = true)
	{
		whitelistBlocks = new List<int>(indexes);

		if (alsoHilite)
		{
			hiliteBlocks = whitelistBlocks;
		}
		
		UpdateBlocks();
	}

	public Block GetBlock(int index)
	{
		return blocks[index];
	}
	/// <summary>
	/// Column first, then row; an off-board pair makes BlockIndex return -1, which the array
	/// rejects.
	/// </summary>
	public Block GetBlock(int x, int y)
	{
		return blocks[BlockIndex(y, x)];
	}

	public List<((int x, int y) coords, Block block)> GetBlocks(bool includeBlank=false)
	{
		List<((int x, int y) coords, Block block)> result = new List<((int x, int y) coords, Block block)>();

		for (int i = 0; i < 64; i++)
		{
			if (includeBlank || values[i] != Cube.Type.Blank)
			{
				result.Add((BlockCoordinates(i), blocks[i]));
			}
		}

		return result;
	}

	/// <summary>
	/// True on the first shape with any fitting placement; an empty list gives false.
	/// </summary>
	public bool WillShapesFit(List<ShapeDefinition> shapes)
	{
		foreach (ShapeDefinition shape in shapes)
		{
			for (int y = 8 - shape.height; y >= 0; y--)
			{
				for (int x = 8 - shape.width; x >= 0; x--)
				{
					if (WillShapeFitAtPosition(shape, x, y))
					{
						return true;
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// The bounds check runs first so BlockIndex below never returns -1.
	/// </summary>
	public bool WillShapeFitAtPosition(ShapeDefinition shape, int x, int y)
	{
		if (x < 0 || y < 0 || x + shape.width > 8 || y + shape.height > 8)
		{
			return false;
		}

		foreach (ShapeDefinition.Block block in shape.blocks)
		{
			if (values[BlockIndex(y + block.y, x + block.x)] != Cube.Type.Blank)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// A second ghost for the same shape is refused with null. The sentinel coordinates and
	/// onScreen false make the first fitting MoveGhost count as a change and repaint.
	/// </summary>
	public Ghost CreateGhost(Shape shape, Vector2 position)
	{
		if (ghosts.ContainsKey(shape))
		{
			Debug.LogError("Board already contains ghost for shape");
			return null;
		}
		
		// Each block becomes an offset from the shape's corner cell, e.g. block (x 1, y 2) gives
		// 17; MoveGhost adds the snapped corner's index.
		List<int> tempBlocks = new List<int>();
		foreach (ShapeDefinition.Block block in shape.def.blocks)
		{
			tempBlocks.Add(BlockIndex(block.y, block.x));
		}
		
		var scoreIndicator = Instantiate(app.scoreLabelPrefab, transform.root, false);
		scoreIndicator.SetActive(false);
		
		Ghost ghost = new Ghost()
		{
			x = -99999,
			y = -99999,
			shape = shape,
			scoreIndicator = scoreIndicator.GetComponent<ScoreValue>(),
			filledRows = new int[0],
			filledColumns = new int[0],
			blocks = tempBlocks.ToArray(),
			onScreen = false
		};
		
		ghosts.Add(shape, ghost);

		if (shape.def.value == Cube.Type.Wild)
		{
			app.Sfx.StartWildMusic();
		}

		return MoveGhost(shape, position);
	}

	/// <summary>
	/// Recomputes predicted lines and score, and repaints, only when visibility or the snapped cell
	/// changes; otherwise it returns the ghost untouched.
	/// </summary>
	public Ghost MoveGhost(Shape shape, Vector2 position)
	{
		if (ghosts.ContainsKey(shape) == false)
		{
			Debug.LogError("Cannot find ghost for shape");
			return null;
		}

		var ghost = ghosts[shape];
		// The shape's bottom-left corner rounds to the nearest cell, so it snaps once it is more
		// than half a cell past a boundary.
		Vector2Int s = GetBoardCoordinates(GetCornerPosition(shape, position));

		List<int> fillIndexes = new List<int>();

		// Keeping s.x + width within 8 lets the added offsets stay in their row instead of
		// wrapping into the next.
		bool fits = s.x >= 0 && s.y >= 0
		            && s.x + ghost.shape.def.width <= 8
		            && s.y + ghost.shape.def.height <= 8;
		
		if (fits)
		{
			int o = BlockIndex(s.y, s.x);
			foreach (int block in ghost.blocks)
			{
				fillIndexes.Add(o + block);
				if (values[o + block] != Cube.Type.Blank 
				    || (whitelistBlocks.Count > 0 && !whitelistBlocks.Contains(o + block)))
				{
					fits = false;
					break;
				}
			}
		}

		// A ghost dragged around while it fits nowhere does no work here.
		if ((!ghost.onScreen && fits)
		    || (ghost.onScreen && !fits)
		    || (fits && (s.x != ghost.x || s.y != ghost.y)))
		{
			ghost.x = s.x;
			ghost.y = s.y;
			ghost.worldPosition = GetWorldCoordinates(ghost.x, ghost.y, ghost.shape.def.width, ghost.shape.def.height);
			ghost.onScreen = fits;
			
			List<int> filledRows = new List<int>();
			List<int> filledColumns = new List<int>();

			if (fits)
			{
				// A row counts as complete when each of its cells is filled or covered by the
				// ghost. Only rows and columns inside the shape's span can change, so only those
				// are tested.
				for (int h = 0; h < ghost.shape.def.height; h++)
				{
					int e;
					for (e = 0; e < 8; e++)
					{
						int boardIndex = BlockIndex(ghost.y + h, e);
						
						if (values[boardIndex] == Cube.Type.Blank
						    && !fillIndexes.Contains(boardIndex))
						{
							break;
						}
					}

					if (e == 8)
					{
						filledRows.Add(h + ghost.y);
					}
				}

				for (int v = 0; v < ghost.shape.def.width; v++)
				{
					int e;
					for (e = 0; e < 8; e++)
					{
						int boardIndex = BlockIndex(e, v + ghost.x);
						
						if (values[boardIndex] == Cube.Type.Blank
						    && !fillIndexes.Contains(boardIndex))
						{
							break;
						}
					}

					if (e == 8)
					{
						filledColumns.Add(v + ghost.x);
					}
				}
			}

			ghost.filledRows = filledRows.ToArray();
			ghost.filledColumns = filledColumns.ToArray();

			// The old preview loop is killed on every wild update and recreated only at a fitting
			// cell.
			if (ghost.shape.def.value == Cube.Type.Wild)
			{
				if (ghostWildTiles != null)
				{
					ghostWildTiles.Kill();
				}

				if (fits)
				{
					float ts = 0.1f;
					// Tiles move at 0.1 s per cell. The appended callback restarts the sequence so
					// it loops, and OnKill clears the field.
					ghostWildTiles = SpawnWildTiles(ghost.y, ghost.x, ts, true);
					ghostWildTiles.SetDelay(ts * 1.5f);
					ghostWildTiles.AppendCallback(() =>
					{
						ghostWildTiles.Restart();
					});
					ghostWildTiles.OnKill(() =>
					{
						ghostWildTiles = null;
					});					
				}

			}
			
			
			if (ghost.onScreen)
			{
				var cv = app.GetCube(ghost.shape.def.value).pointValue;
				int totalLines = filledRows.Count + filledColumns.Count;

				// Wild preview: 500, plus 50 for each occupied cell in the ghost's column and its
				// row.
				if (ghost.shape.def.value == Cube.Type.Wild)
				{
					ghost.shapeScore = 500;
					ghost.comboScore = 0;

					for (int i = 0; i < 8; i++)
					{
						if (values[BlockIndex(i, ghost.x)] != Cube.Type.Blank)
						{
							ghost.comboScore += 50;
						}
						
						if (values[BlockIndex(ghost.y, i)] != Cube.Type.Blank)
						{
							ghost.comboScore += 50;
						}
					}
				}
				else
				{
					// pointValue per block, plus pointValue * 10 * k for the k-th line: pointValue
					// 5, 4 blocks and 2 lines give 20 + 50 + 100 = 170.
					ghost.shapeScore = cv * ghost.blocks.Length;
					ghost.comboScore = 0;
					for (int i = 1; i <= totalLines; i++)
					{
						ghost.comboScore += cv * 10 * i;
					}

				}
			}
			else
			{
				ghost.comboScore = ghost.shapeScore = 0;
			}



			if (ghostOrder.Contains(ghost))
			{
				ghostOrder.Remove(ghost);
			}
			ghostOrder.Add(ghost);
			
			UpdateBlocks();
		}

		return ghost;
	}
	
	/// <summary>
	/// Writes cells without checking the fit, scores the drop, and stores the resulting sequence as
	/// the current placement animation.
	/// </summary>
	public void AddShape(ShapeDefinition shapeDefinition, int x, int y, bool score=true)
	{
		var offset = BlockIndex(y, x);
		int r, c, i, j;
			
		var cube = app.GetCube(shapeDefinition.value);
		
		// Centering for the shape
		var origin = GetWorldCoordinates(x, y, shapeDefinition.width, shapeDefinition.height);
		
		var sequence = DOTween.Sequence();
		app.Sfx.PlayPlaceShape();
		
		var filledRows = new List<int>();
		var filledColumns = new List<int>();

		int shapeScore = 0;	
		int comboScore = 0;
		
		
		if (cube.type == Cube.Type.Wild)
		{
			float ts = 0.1f;
			shapeScore = 500;
			
			app.Sfx.PlayDropWildTile();
			// Clears outward one distance step per 0.1 s in the four directions. Each occupied
			// cell at distance dist is blanked, adds pointValue to the combo, and explodes at dist
			// * 0.1 s. Off-board targets come back as -1 and are skipped.
			for (int dist = 1; dist < 8; dist++)
			{
				int[] targets = new[]
				{
					BlockIndex(y + dist, x),
					BlockIndex(y, x + dist),
					BlockIndex(y - dist, x),
					BlockIndex(y, x - dist)
				};

				bool shouldDelay = false;
				
				foreach (var target in targets)
				{
					if (target >= 0 && values[target] != Cube.Type.Blank)
					{
						shouldDelay = true;
						comboScore += cube.pointValue;
						values[target] = Cube.Type.Blank;
					
						sequence.Insert(dist * ts, TriggerWildExplosion(target, cube.pointValue));
					}
				}

				// One sound per distance that hit anything, not per cell.
				if (shouldDelay)
				{
					sequence.InsertCallback(ts * dist, app.Sfx.PlayWildTileExplosion);	
				}
			}
			
			sequence.Insert(0f, SpawnWildTiles(y, x, ts, false));
		}
		else
		{
			// Per touched row, the columns filled, and per touched column, the rows filled, so
			// only those lines are checked.
			var columnsInRow = new Dictionary<int, List<int>>();
			var rowsInColumn = new Dictionary<int, List<int>>();
			foreach (ShapeDefinition.Block block in shapeDefinition.blocks)
			{
				r = y + block.y;
				c = x + block.x;
				offset = BlockIndex(r, c);
				values[offset] = shapeDefinition.value;

				if (columnsInRow.ContainsKey(r))
				{
					columnsInRow[r].Add(c);
				}
				else
				{
					columnsInRow.Add(r, new List<int>{c});
				}

				if (rowsInColumn.ContainsKey(c))
				{
					rowsInColumn[c].Add(r);
				}
				else
				{
					rowsInColumn.Add(c, new List<int>{r});
				}
			}

			List<int> completedRows = new List<int>();
			List<int> completedColumns = new List<int>();
			foreach (int key in columnsInRow.Keys)
			{
				var row = true;
				for (c = 0; c < 8; c++)
				{
					offset = BlockIndex(key, c);
					if (values[offset] == Cube.Type.Blank && !columnsInRow[key].Contains(c))
					{
						row = false;
						break;
					}
				}

				if (row)
				{
					completedRows.Add(key);
				}
			}

			foreach (int key in rowsInColumn.Keys)
			{
				var column = true;
				for (r = 0; r < 8; r++)
				{
					offset = BlockIndex(r, key);
					if (values[offset] == Cube.Type.Blank && rowsInColumn[key].Contains(r) == false)
					{
						column = false;
						break;
					}
				}

				if (column)
				{
					completedColumns.Add(key);
				}
			}

			
			// Keyed by index, so a cell where a cleared row crosses a cleared column explodes
			// once.
			var clearedBlocks = new Dictionary<int, bool>();

			// Each r clears cell r of every completed column and every completed row.
			for (r = 0; r < 8; r++)
			{
				foreach (var column in completedColumns)
				{
					j = BlockIndex(r, column);
					values[j] = Cube.Type.Blank;
					clearedBlocks[j] = true;
				}
				foreach (var row in completedRows)
				{
					j = BlockIndex(row, r);
					values[j] = Cube.Type.Blank;
					clearedBlocks[j] = true;
				}
			}


			int totalLines = completedRows.Count + completedColumns.Count;
			if (totalLines > 0)
			{
				// One line gives a medium haptic; two or more give a heavy one and also show the
				// combo graphic.
				HapticTypes haptic = HapticTypes.LightImpact;

				if (totalLines == 1)
				{
					haptic = HapticTypes.MediumImpact;
				}
				else if (totalLines > 1)
				{
					haptic = HapticTypes.HeavyImpact;
				}
				
				if (MMVibrationManager.HapticsSupported())
				{
					MMVibrationManager.Haptic(haptic);
				}

				app.Sfx.PlayLineComplete(totalLines);
				if (totalLines > 1)
				{
					var gm = Instantiate(app.comboPrefab);
					gm.transform.localPosition = Vector3.zero;

					gm.GetComponent<ComboGraphic>().Init(totalLines);
					gm.transform.SetParent(transform, false);
				}
				
				foreach (var index in clearedBlocks.Keys)
				{
					blocks[index].Explode(Cube.Type.Blank, totalLines);
				}	
			}
			

			
			UpdateBlocks();

			// 3 blocks at pointValue 10 with 3 lines give 30 + 100 + 200 + 300 = 630.
			shapeScore = shapeDefinition.blocks.Length * cube.pointValue;
			
			// Calculate combo point score
			for (i = 1; i <= totalLines; i++)
			{
				comboScore += cube.pointValue * 10 * i;
			}
		}

		// EmitScore gets the full total. A wild drop's visual score shows only the 500 base,
		// because each explosion shows its own value.
		if (score)
		{
			GM.EmitScore(shapeScore + comboScore);
			GM.EmitVisualScore(cube.type == Cube.Type.Wild ? shapeScore : shapeScore + comboScore, origin);
		}
		
		// Kill(true) completes the previous placement before replacing it, so its tiles and
		// explosions finish at once.
		if (currentBlocksAnimation != null)
		{
			currentBlocksAnimation.Kill(true);
		}
		
		sequence.OnKill(() =>
		{
			currentBlocksAnimation = null;
		});
		currentBlocksAnimation = sequence;
	}

	public void End()
	{
		if (currentBlocksAnimation != null)
		{
			currentBlocksAnimation.Complete(true);
		}
	}

	/// <summary>
	/// The event is built from the ghost's last computed state before RemoveGhost discards the
	/// ghost. A non-fitting drop still returns an event, with didScore false, and places nothing.
	/// </summary>
	public ShapeDropEvent TryToApplyGhost(Shape shape)
	{
		if (ghosts.ContainsKey(shape) == false)
		{
			Debug.LogError("Cannot find ghost for shape");
			return null;
		}

		Ghost ghost = ghosts[shape];

		ShapeDropEvent e = new ShapeDropEvent
		{
			shapeDefinition = ghost.shape.def,
			tile = ghost.shape.def.value,
			worldPosition = ghost.worldPosition,
			boardPosition = new Vector2Int(ghost.x, ghost.y),
			didScore = ghost.onScreen,
			linesFilled = ghost.filledRows.Length + ghost.filledColumns.Length,
			shapeScore = ghost.shapeScore,
			comboScore = ghost.comboScore
		};
		
		RemoveGhost(shape);

		if (e.didScore)
		{
			AddShape(ghost.shape.def, ghost.x, ghost.y);
		}
		
		return e;
	}

	/// <summary>
	/// Unknown shapes are ignored; a wild ghost also stops the wild music and its preview loop.
	/// </summary>
	public void RemoveGhost(Shape shape)
	{
		if (ghosts.ContainsKey(shape))
		{
			if (shape.def.value == Cube.Type.Wild)
			{
				app.Sfx.StopWildMusic();

				if (ghostWildTiles != null)
				{
					ghostWildTiles.Kill();
				}
			}
			
			Ghost ghost = ghosts[shape];

			ghostOrder.Remove(ghost);
			
			ghost.scoreIndicator.DOKill();
			Destroy(ghost.scoreIndicator.gameObject);
			
			ghosts.Remove(shape);
			
			UpdateBlocks();
		}
	}

	/// <summary>
	/// Fades the background from the transparent colour set in Setup to opaque.
	/// </summary>
	public Tweener TurnToStone(float duration)
	{
		return background.DOColor(new Color(0x5c / 255f, 0x53 / 255f, 0x4c / 255f, 1f), duration);
	}

	/// <summary>
	/// x and y are the snapped bottom-left cell and may be off board. filledRows and filledColumns
	/// are the lines a drop would complete, and the scores are what it would earn.
	/// </summary>
	public class Ghost
	{
		public int x;
		public int y;
		public Vector3 worldPosition;
		public Shape shape;
		public ScoreValue scoreIndicator;
		public int[] blocks;
		public bool onScreen;
		public bool onBoard;
		public int[] filledRows;
		public int[] filledColumns;
		public int shapeScore;
		public int comboScore;
	}
	
	
	/// <summary>
	/// Row 2, column 3 gives 19; any off-board cell gives -1, which callers use to skip targets.
	/// </summary>
	private int BlockIndex(int r, int c)
	{
		if (r < 0 || r >= 8 || c < 0 || c >= 8)
		{
			return -1;
		}

		return (r * 8) + c;
	}

	/// <summary>
	/// Index 19 gives (x 3, y 2).
	/// </summary>
	private (int x, int y) BlockCoordinates(int index)
	{
		int c = index % 8;
		int r = index / 8;

		return (c, r);
	}

	/// <summary>
	/// Grows square rings from the centre, each starting 0.2 s after the previous one. Ring len
	/// spans 4 - len through 3 + len, so len 1 is the four centre cells. len 2 adds rows 2 and 5
	/// over columns 2..5, plus columns 2 and 5 over rows 3..4.
	/// </summary>
	private Sequence AnimateOpenRipple()
	{
		var seq = DOTween.Sequence();
					
		Ease ease = Ease.OutBack;

		float animDelay = 0.2f;
		float animDuration = 0.2f;
		float timeOffset = 0f;
		for (int len = 1; len <= 4; len++)
		{
			timeOffset = (len - 1) * animDelay;
			
			for (int pos = 4 - len; pos < 4 + len; pos++)
			{
				// para cima
				seq.Insert(timeOffset, blocks[BlockIndex(4 - len, pos)].transform.DOScale(1f, animDuration).SetEase(ease));
				
				// para baixo
				seq.Insert(timeOffset, blocks[BlockIndex((3 + len), pos)].transform.DOScale(1f, animDuration).SetEase(ease));
					
			}
			
			// The side loop skips the ring's top and bottom rows, which the loop above already
			// animated.
			for (int negpos = 5 - len; negpos < 3 + len; negpos++)
			{
				// para esquerda
				seq.Insert(timeOffset, blocks[BlockIndex(negpos, (4 - len))].transform.DOScale(1f, animDuration).SetEase(ease));
				
				// para direita
				seq.Insert(timeOffset, blocks[BlockIndex(negpos, (3 + len))].transform.DOScale(1f, animDuration).SetEase(ease));
			}
		}

		return seq;
	}

	/// <summary>
	/// Builds each cell's look from values and highlights, then lets on-screen ghosts in ghostOrder
	/// paint over it, later ones winning, and finally applies all 64.
	/// </summary>
	private void UpdateBlocks()
	{
		var marked = new List<(Block.State state, Cube.Type value)>(64);
		for (var i = 0; i < 64; i++)
		{
			Block.State state = Block.State.Normal;

			if (hiliteBlocks.Contains(i))
			{
				state = Block.State.Hilite;
			}

			marked.Add((state, values[i]));
		}

		foreach (var ghost in ghostOrder)
		{
			if (ghost.onScreen)
			{
				// Marks the wild ghost's whole row and column: empty cells highlighted, occupied
				// ones shown as wild.
				if (ghost.shape.def.value == Cube.Type.Wild)
				{
					for (int i = 0; i < 8; i++)
					{
						var h = BlockIndex(ghost.y, i);
						
						if (values[h] == Cube.Type.Blank)
						{
							marked[h] = (Block.State.Hilite, Cube.Type.Blank);
						}
						else
						{
							marked[h] = (Block.State.Full, Cube.Type.Wild);
						}

						var v = BlockIndex(i, ghost.x);
						if (values[v] == Cube.Type.Blank)
						{
							marked[v] = (Block.State.Hilite, Cube.Type.Blank);
						}
						else
						{
							marked[v] = (Block.State.Full, Cube.Type.Wild);
						}
					}
				}
				else
				{
					int h;
					for (var i = 0; i < 8; i++)
					{
						foreach (var j in ghost.filledRows)
						{
							h = BlockIndex(j, i);
							marked[h] = (Block.State.Full, ghost.shape.def.value);
						}

						foreach (var k in ghost.filledColumns)
						{
							h = BlockIndex(i, k);
							marked[h] = (Block.State.Full, ghost.shape.def.value);
						}
					}
				}
				
				
				// A newly shown indicator jumps into place; one already visible glides there over
				// 0.3 s.
				if (!ghost.scoreIndicator.gameObject.activeSelf)
				{
					ghost.scoreIndicator.transform.position = ghost.worldPosition;
					ghost.scoreIndicator.gameObject.SetActive(true);	
				}
				else
				{
					ghost.scoreIndicator.transform.DOMove(ghost.worldPosition, 0.3f);
				}
				ghost.scoreIndicator.SetValue(ghost.comboScore + ghost.shapeScore);
				
					
				
				// Ghost cells go last, over the ghost's own line previews.
				int s = BlockIndex(ghost.y, ghost.x);
				foreach (int block in ghost.blocks)
				{
					marked[s + block] = (Block.State.Ghost, ghost.shape.def.value);
				}
			}
			else if (ghost.scoreIndicator.gameObject.activeSelf)
			{
				ghost.scoreIndicator.gameObject.SetActive(false);
			}
		}

		
		for (var i = 0; i < 64; i++)
		{
			var (state, value) = marked[i];
			blocks[i].SetState(state, value);
		}
	}
	
	
	
	/// <summary>
	/// Offset from the container's bottom-left, divided by cell size and rounded: 26 units with
	/// 10-unit cells gives 2.6, then column 3. Results can fall outside 0..7.
	/// </summary>
	private Vector2Int GetBoardCoordinates(Vector2 position)
	{
		Vector2 rp = new Vector2(position.x, position.y);
		Vector3[] corners = new Vector3[4];
		blockContainer.GetComponent<RectTransform>().GetWorldCorners(corners);
		
		// Adjust relative to minimum y
		rp.x -= corners[0].x;
		rp.y -= corners[0].y;
		
		// Compute cell size
		float horizontal = corners[3].x - corners[0].x;
		float bs = horizontal / 8;
		
		// Get relative position
		rp.x /= bs;
		rp.y /= bs;
		
		return new Vector2Int(Mathf.RoundToInt(rp.x), Mathf.RoundToInt(rp.y));
	}

	/// <summary>
	/// Moves a pivot-relative position to the shape's bottom-left: a 100-unit-wide shape with pivot
	/// 0.5 shifts left 50. A zero pivot needs nothing.
	/// </summary>
	private Vector2 GetCornerPosition(Shape shape, Vector2 position)
	{
		Vector2 np = new Vector2(position.x, position.y);
			
		var rt = shape.GetComponent<RectTransform>();
		if (Math.Abs(rt.pivot.x) > Mathf.Epsilon || Math.Abs(rt.pivot.y) > Mathf.Epsilon)
		{
			Vector3[] wCorners = new Vector3[4];
			rt.GetWorldCorners(wCorners);
			np.x -= (wCorners[3].x - wCorners[0].x) * rt.pivot.x;
			np.y -= (wCorners[1].y - wCorners[0].y) * rt.pivot.y;
		}

		return np;
	}

	/// <summary>
	/// Marks each origin -1, then walks outward writing 0, 1, 2… until it meets a cell whose value
	/// is already no greater. Origins {1, 6} give [0, -1, 0, 1, 1, 0, -1, 0]. Origins must lie in
	/// 0..7.
	/// </summary>
	private int[] GetLineFillIntervals(List<int> origins)
	{
		int[] index = new[]{10, 10, 10, 10, 10, 10, 10, 10};

		foreach (int origin in origins)
		{
			index[origin] = -1;

			int power = 0;
			for (int i = origin - 1; i >= 0; i--)
			{
				if (index[i] <= power)
				{
					break;
				}

				index[i] = power++; 
			}
			
			power = 0;
			for (int i = origin + 1; i < 8; i++)
			{
				if (index[i] <= power)
				{
					break;
				}

				index[i] = power++;
			}
		}

		return index;
	}

	/// <summary>
	/// Sends one tile per direction to just past the board edge, skipping any edge the cell is
	/// already on. Durations are row, 8 - row, col or 8 - col times speed, so row 2 at 0.1 takes
	/// 0.2 s downward.
	/// </summary>
	private Sequence SpawnWildTiles(int row, int col, float speed, bool isGhost)
	{
		Sequence sequence = DOTween.Sequence();
		
		if (row > 0)
		{
			sequence.Insert(0f, SpawnWildTile(row, col, -1, col, row * speed, isGhost));
		}
		if (row < 7)
		{
			sequence.Insert(0f, SpawnWildTile(row, col, 8, col, (8 - row) * speed, isGhost));
		}	 
		if (col > 0)
		{
			sequence.Insert(0f, SpawnWildTile(row, col, row, -1, col * speed, isGhost));
		}
		if (col < 7)
		{
			sequence.Insert(0f, SpawnWildTile(row, col, row, 8, (8 - col) * speed, isGhost));
		}
		
		return sequence;
	}

	/// <summary>
	/// Makes a wild-cube Image at the origin cell and moves it linearly to the destination. A ghost
	/// tile is drawn at 0.9 scale and fades out as it travels. The object is destroyed when the
	/// sequence is killed.
	/// </summary>
	private Sequence SpawnWildTile(int oRow, int oCol, int dRow, int dCol, float duration, bool isGhost)
	{
		var obj = new GameObject();
		obj.AddComponent<RectTransform>();
		obj.AddComponent<CanvasRenderer>();
		var i = obj.AddComponent<Image>();
		i.sprite = app.GetCube(Cube.Type.Wild).Image();
		i.SetNativeSize();
				
		obj.transform.SetParent(wildTileContainer.transform, false);
		obj.transform.localPosition = Vector3.zero;
		
		obj.transform.position = GetWorldCoordinates(oCol, oRow, 1, 1);
		Vector3 final = GetWorldCoordinates(dCol, dRow, 1, 1);

		Sequence seq = DOTween.Sequence();
		seq.Append(obj.transform.DOMove(final, duration).SetEase(Ease.Linear));

		if (isGhost)
		{
			obj.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
			seq.Join(i.DOFade(0f, duration));	
		}

		
		seq.OnKill(() =>
		{
			Destroy(obj);
		});
		return seq;
	}

	/// <summary>
	/// Explosion, score popup and light haptic all fire at this sequence's start; AddShape offsets
	/// it by the cell's distance.
	/// </summary>
	private Sequence TriggerWildExplosion(int index, int scoreValue)
	{
		var (x, y) = BlockCoordinates(index);

		Sequence seq = DOTween.Sequence();
		seq.AppendCallback(() => blocks[index].Explode(Cube.Type.Blank, 3));
		seq.InsertCallback(0f, () =>
		{
			GM.EmitVisualScore(scoreValue, GetWorldCoordinates(x, y, 1, 1));
			
			if (MMVibrationManager.HapticsSupported())
			{
				MMVibrationManager.Haptic(HapticTypes.LightImpact);	
			}
		});
		
		return seq;	
	}
}
