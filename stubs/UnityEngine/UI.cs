// Stand-in for Unity UI (UnityEngine.UI, com.unity.ugui): plain holders for Graphic, Image, Button,
// ScrollRect, LayoutElement and CanvasScaler; a Button's onClick invokes its listeners.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public abstract class Graphic : Behaviour
    {
        public virtual Color color { get; set; } = Color.white;
        // A UI element sits on a RectTransform; the object's Transform is turned into one if needed.
        public RectTransform rectTransform => transform as RectTransform ?? (RectTransform)gameObject.AddComponent(typeof(RectTransform));
    }

    public class Image : Graphic { }

    public class Button : Behaviour
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class ScrollRect : Behaviour
    {
        float verticalPosition;
        public RectTransform content { get; set; }
        // 0 is the bottom of the content, 1 the top; the view cannot scroll past either end.
        public float verticalNormalizedPosition { get => verticalPosition; set => verticalPosition = Mathf.Clamp01(value); }
    }

    public class LayoutElement : Behaviour { }

    public class CanvasScaler : Behaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
    }
}
