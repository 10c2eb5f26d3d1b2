// Stand-in of the Unity engine (not the engine itself), written for this project's scripts:
// UI holders (Graphic, Image, Text, Selectable, Button, Slider) and the pointer-event interfaces.
// Nothing is laid out or drawn; the host plays the EventSystem, calls the pointer handlers and the buttons' methods itself.
namespace UnityEngine.EventSystems
{
    /// <summary>A holder: the host plays the EventSystem and calls the handlers itself.</summary>
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
    }

    /// <summary>What the host passes to the pointer handlers.</summary>
    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
}

namespace UnityEngine
{
    /// <summary>UI root holder. Adding it gives the object a RectTransform.</summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour { }
}

namespace UnityEngine.UI
{
    /// <summary>Base of the drawn UI elements: a colour. Adding one gives the object a RectTransform.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        Color col = Color.white;
        public virtual Color color { get => col; set => col = value; }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic { }

    /// <summary>Image holder: sprite and fillAmount (clamped to 0..1 as in the engine).</summary>
    public class Image : MaskableGraphic
    {
        float fill = 1f;
        public Sprite sprite { get; set; }
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
    }

    public class Text : MaskableGraphic
    {
        string s = "";
        public virtual string text { get => s; set => s = value ?? ""; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : MonoBehaviour
    {
        bool inter = true;
        public bool interactable { get => inter; set => inter = value; }
        /// <summary>Nothing is focused or highlighted here.</summary>
        public virtual void Select() { }
    }

    /// <summary>A holder: the host calls the method a button's onClick would call.</summary>
    public class Button : Selectable { }

    public class Slider : Selectable { }
}
