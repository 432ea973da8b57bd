// Stand-in for the Unity engine's UI: events, canvas, graphics, selectables, the event system and
// IMGUI's selection grid. host/ presses buttons and pointer handlers for the user.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveListener(UnityAction call) { listeners.Remove(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour { }

    public class CanvasRenderer : Component
    {
        float alpha = 1f;
        public void SetAlpha(float value) { alpha = value; }
        public float GetAlpha() { return alpha; }
    }

    public static class GUI
    {
        /// <summary>Gives the cell whose label the host clicked this frame, else the current one.</summary>
        public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount)
        {
            int clicked = Engine.guiClick == null ? -1 : Array.IndexOf(texts, Engine.guiClick);
            if (clicked >= 0) selected = clicked;
            var cells = new List<string>();
            for (int i = 0; i < texts.Length; i++) cells.Add(i == selected ? "[" + texts[i] + "]" : texts[i]);
            Engine.guiDrawn.Add(string.Join(" ", cells));
            return selected;
        }
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : Behaviour
    {
        public Vector2 referenceResolution = new Vector2(800, 600);
    }

    public class Graphic : MonoBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        float fadeFrom, fadeTo, fadeTime, fadeElapsed = -1f;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public CanvasRenderer canvasRenderer
        {
            get { return GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>(); }
        }

        /// <summary>Fades the renderer's alpha to the target over the duration, in game time.</summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            fadeFrom = canvasRenderer.GetAlpha();
            fadeTo = alpha;
            fadeTime = duration;
            fadeElapsed = 0f;
            if (duration <= 0f) { canvasRenderer.SetAlpha(alpha); fadeElapsed = -1f; }
        }

        void Update()
        {
            if (fadeElapsed < 0f) return;
            fadeElapsed += Time.deltaTime;
            canvasRenderer.SetAlpha(Mathf.Lerp(fadeFrom, fadeTo, fadeElapsed / fadeTime));
            if (fadeElapsed >= fadeTime) fadeElapsed = -1f;
        }
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        public float minValue;
        public float maxValue = 1f;
        [SerializeField] float m_Value;
        public float value { get { return m_Value; } set { m_Value = Mathf.Clamp(value, minValue, maxValue); } }
    }

    public class InputField : Selectable
    {
        public string text = "";
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        void OnEnable() { current = this; }

        /// <summary>True in a frame where the host's pointer acts on a UI object.</summary>
        public bool IsPointerOverGameObject() { return Engine.pointerOverUI; }
    }
}
