// Stand-in for Unity's UnityEngine.UI and EventSystems APIs, plus the asset placeholders: plain data, nothing is drawn.
namespace UnityEngine {
  public class Sprite : Object {
    public Sprite(string name) {
      this.name = name;
    }
  }

  public class CanvasGroup : Behaviour {
    public float alpha { get; set; } = 1f;
  }

  public class CanvasRenderer : Component { }
}

namespace UnityEngine.UI {
  public abstract class Graphic : MonoBehaviour {
    public Color color { get; set; } = Color.white;
  }

  public class Image : Graphic {
    public Sprite sprite { get; set; }

    // Nothing is drawn, so there is no native size to take.
    public void SetNativeSize() { }
  }

  public class Text : Graphic {
    public string text { get; set; } = "";
  }
}

namespace UnityEngine.EventSystems {
  public class PointerEventData {
    public Vector2 position { get; set; }
  }

  public interface IPointerDownHandler {
    void OnPointerDown(PointerEventData eventData);
  }

  public interface IPointerUpHandler {
    void OnPointerUp(PointerEventData eventData);
  }

  public interface IDragHandler {
    void OnDrag(PointerEventData eventData);
  }
}
