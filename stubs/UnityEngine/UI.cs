// Stand-in for the Unity engine's UnityEngine.UI and UnityEngine.Events: only the members that
// src/, the example and the tests call.
namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        event UnityAction _listeners;

        public void AddListener(UnityAction call) => _listeners += call;

        public void Invoke() => _listeners?.Invoke();
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    public class Graphic : Behaviour
    {
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Text : Graphic
    {
        public string text { get; set; }
    }

    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
        public Sprite disabledSprite { get; set; }
    }

    public class Selectable : Behaviour
    {
        public enum Transition { None, SpriteSwap }

        /// <summary>
        /// Starts at None; Unity's Selectable starts at ColorTint, which this enum lacks.
        /// </summary>
        public Transition transition { get; set; }
        public SpriteState spriteState { get; set; }
        public Graphic targetGraphic { get; set; }
        public Image image => targetGraphic as Image;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }
}
