/*
 * The three slots that hold the shapes waiting to be placed. Emptying the last slot asks the
 * GameManager for new shapes at once, and the powers reshape what is staged.
 */
using System.Collections.Generic;
using UnityEngine;

public class StagingArea : MonoBehaviour {
  public RectTransform[] slots;
  public GameObject blockPrefab;
  public float stagedScale = 0.5f;
  public float powerBarHeight = 120f;

  /// <summary>
  /// Indexed by slot; a null entry is an empty slot, and the staging area counts as empty only when
  /// every entry is null.
  /// </summary>
  private Shape[] shapes = new Shape[3];
  /// <summary>
  /// Kept apart from the shapes so that shapes built later by SetShapes take on the enabled state
  /// of their slot.
  /// </summary>
  private bool[] enabledSlots = { true, true, true };
  private GameManager GM;
  private GameBoard board;

  void Awake() {
    GM = GetComponentInParent<GameManager>();
    board = GM.GetComponentInChildren<GameBoard>();
  }

  // without a power bar the staging area moves down into its place
  public void Setup(bool hasPowerBar) {
    // Three null definitions clear every slot and leave it empty.
    SetShapes(new List<ShapeDefinition> { null, null, null });
    if(!hasPowerBar) transform.localPosition -= new Vector3(0, powerBarHeight, 0);
  }

  public void SetShapes(List<ShapeDefinition> defs) {
    for(int i = 0; i < shapes.Length; i++) {
      if(shapes[i] != null) Destroy(shapes[i].gameObject);
      shapes[i] = null;
      // Slots beyond the end of defs, or given a null definition, stay empty; definitions beyond
      // the third are never read.
      if(i >= defs.Count || defs[i] == null) continue;

      GameObject obj = new GameObject("Shape");
      obj.AddComponent<RectTransform>();
      obj.transform.SetParent(slots[i], false);
      shapes[i] = obj.AddComponent<Shape>();
      shapes[i].Setup(defs[i], blockPrefab, stagedScale);
      shapes[i].enabled = enabledSlots[i];
    }
  }

  public List<Shape> GetShapes() {
    List<Shape> result = new List<Shape>();
    foreach(Shape shape in shapes) {
      if(shape != null) result.Add(shape);
    }
    return result;
  }

  public Shape GetShape(int slot) {
    return shapes[slot];
  }

  public bool IsEmpty() {
    return GetShapes().Count == 0;
  }

  public void DestroyShape(Shape shape) {
    int slot = System.Array.IndexOf(shapes, shape);
    if(slot < 0) return;
    shapes[slot] = null;
    Destroy(shape.gameObject);
    // Only removing the last shape this way reports an empty staging area; SetShapes clears slots
    // without reporting it.
    if(IsEmpty()) GM.EmitStagingAreaEmpty();
  }

  public void SetEnabledSlots(bool[] slotsEnabled) {
    // The caller's array is kept, not copied, and needs an entry for each of the three slots.
    enabledSlots = slotsEnabled;
    for(int i = 0; i < shapes.Length; i++) {
      if(shapes[i] != null) shapes[i].enabled = enabledSlots[i];
    }
  }

  public void ResetDragging() {
    foreach(Shape shape in GetShapes()) {
      board.RemoveGhost(shape);
      shape.GoHome();
    }
  }

  public void UpgradeShapes(Cube.Type type) {
    Reshape(def => new ShapeDefinition(type, def.blocks, def.isSquare));
  }

  public void ShrinkShapes() {
    Reshape(def => new ShapeDefinition(def.value, new[] { new ShapeDefinition.Block(0, 0) }, true));
  }

  public void RotateShapes() {
    Reshape(ShapeDefinition.Rotate);
  }

  /// <summary>
  /// Each staged shape is rebuilt in its own slot from its current definition, and empty slots stay
  /// empty; ShrinkShapes, for example, keeps a shape's value but leaves it a single block at (0,
  /// 0).
  /// </summary>
  private void Reshape(System.Func<ShapeDefinition, ShapeDefinition> change) {
    foreach(Shape shape in GetShapes()) {
      shape.Setup(change(shape.def), blockPrefab, stagedScale);
    }
  }
}
