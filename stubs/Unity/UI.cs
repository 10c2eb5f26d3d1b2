// Stand-in of the Unity engine (not the engine itself), written for this project's scripts:
// UI holders (Graphic, Image, Text, Selectable, Button, Slider), UnityEvent, and the pointer-event interfaces.
// Nothing is laid out or drawn; the host plays the EventSystem and calls the pointer handlers itself.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public abstract class UnityEventBase
    {
        internal abstract UnityEventBase CloneRemapped(Dictionary<object, object> map);
    }

    /// <summary>Listeners in the order added; Invoke calls them all. A clone (Instantiate) keeps the listeners,
    /// re-bound to the clone's counterparts when their target is inside the cloned hierarchy.</summary>
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke() { foreach (var c in calls.ToArray()) c(); }
        internal override UnityEventBase CloneRemapped(Dictionary<object, object> map)
        {
            var e = (UnityEvent)Activator.CreateInstance(GetType(), true);
            foreach (var c in calls) e.calls.Add((UnityAction)Cloner.Remap(c, map));
            return e;
        }
    }
}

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
        /// <summary>Records this as the selected element (Selectable.current).</summary>
        public virtual void Select() => selected = this;
        [NonSerialized] static Selectable selected;
    }

    /// <summary>onClick is a plain UnityEvent; the host calls onClick.Invoke() for a click.</summary>
    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEngine.Events.UnityEvent { }
        ButtonClickedEvent click = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => click; set => click = value; }
    }

    /// <summary>value is clamped to [minValue, maxValue] as in the engine.</summary>
    public class Slider : Selectable
    {
        float min, max = 1f, val;
        public float minValue { get => min; set { min = value; val = Mathf.Clamp(val, min, max); } }
        public float maxValue { get => max; set { max = value; val = Mathf.Clamp(val, min, max); } }
        public float value { get => val; set => val = Mathf.Clamp(value, min, max); }
    }
}
