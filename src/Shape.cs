/*
 * A staged shape built from Blocks. Pressing it picks it up at board scale, shapeDragOffset cells
 * above the pointer; moving and releasing it hand the drag and the drop to the GameManager. A drop
 * that did not score sends it back to its slot.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class Shape : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler {
  public ShapeDefinition def;

  private List<((int x, int y) coords, Block block)> blocks = new List<((int x, int y) coords, Block block)>();
  private GameManager GM;
  private StagingArea staging;
  private float stagedScale;
  private float blockSize;
  private bool held;

  public void Setup(ShapeDefinition definition, GameObject blockPrefab, float scale) {
    GM = GetComponentInParent<GameManager>();
    staging = GetComponentInParent<StagingArea>();
    stagedScale = scale;

    foreach(var (coords, block) in blocks) {
      Destroy(block.gameObject);
    }
    blocks.Clear();

    def = definition;
    foreach(ShapeDefinition.Block b in def.blocks) {
      Block block = Instantiate(blockPrefab, transform, false).GetComponent<Block>();
      blocks.Add(((b.x, b.y), block));
    }

    RectTransform rt = GetComponent<RectTransform>();
    blockSize = blocks[0].block.GetComponent<RectTransform>().sizeDelta.x;
    rt.sizeDelta = new Vector2(def.width * blockSize, def.height * blockSize);
    foreach(var ((x, y), block) in blocks) {
      block.transform.localPosition = new Vector2(
        (x + 0.5f - def.width * rt.pivot.x) * blockSize,
        (y + 0.5f - def.height * rt.pivot.y) * blockSize
      );
      block.Setup(def.value, Block.State.Normal);
    }

    GoHome();
  }

  public List<Block> GetBlocks() {
    List<Block> result = new List<Block>();
    foreach(var (coords, block) in blocks) {
      result.Add(block);
    }
    return result;
  }

  public List<((int x, int y) coords, Block block)> GetBlocksAndCoordinates() {
    return blocks;
  }

  public void GoHome() {
    held = false;
    transform.localPosition = Vector3.zero;
    transform.localScale = new Vector3(stagedScale, stagedScale, 1f);
  }

  public void OnPointerDown(PointerEventData eventData) {
    held = true;
    transform.localScale = Vector3.one;
    Follow(eventData.position);
    GM.EmitGrabShape(this, transform.position);
  }

  public void OnDrag(PointerEventData eventData) {
    if(!held) return;
    Follow(eventData.position);
    GM.EmitDragShape(this, transform.position);
  }

  public void OnPointerUp(PointerEventData eventData) {
    if(!held) return;
    Follow(eventData.position);
    GM.EmitDropShape(this, transform.position);
    if(staging.GetShapes().Contains(this)) GoHome();
  }

  // held shapes sit above the pointer so that the finger doesn't hide them
  private void Follow(Vector2 pointer) {
    transform.position = new Vector3(pointer.x, pointer.y + GM.shapeDragOffset * blockSize * transform.lossyScale.y, 0f);
  }
}
