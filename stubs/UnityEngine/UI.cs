// Stand-in for the Unity engine's UI (UnityEngine.UI), events (UnityEngine.Events) and event system
// (UnityEngine.EventSystems): components hold their values and raise their events; no layout or
// rendering is computed. Also the empty namespaces UnityEngine.Audio and UnityEngine.Sprites.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>Listeners added in code, plus persistent ones (a target and a method name, as a scene
    /// wires them) that Instantiate copies with their targets moved into the copy.</summary>
    public abstract class UnityEventBase
    {
        internal List<Delegate> m_runtime = new List<Delegate>();
        internal sealed class Call { public object target; public string method; public object[] args; }
        internal List<Call> m_persistent = new List<Call>();

        /// <summary>A listener the scene wires: a method of a target, with a fixed argument if given.</summary>
        public void AddPersistentListener(object target, string method, params object[] args) => m_persistent.Add(new Call { target = target, method = method, args = args.Length > 0 ? args : null });
        public bool HasPersistentListener(object target, string method) => m_persistent.Any(p => p.target == target && p.method == method);
        public void RemoveAllListeners() => m_runtime.Clear();

        internal UnityEventBase CloneFor(Func<object, object> map)
        {
            var c = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            c.m_persistent = m_persistent.Select(p => new Call { target = map(p.target), method = p.method, args = p.args }).ToList();
            return c;
        }

        protected void InvokeAll(object[] args)
        {
            foreach (var p in m_persistent.ToList())
            {
                if (p.target is Object o && o == null) continue;
                object[] a = p.args ?? args;
                MethodInfo m = Player.FindMethod(p.target.GetType(), p.method, a.Length) ?? Player.FindMethod(p.target.GetType(), p.method, 0);
                if (m == null) { Debug.LogError("Missing method " + p.method); continue; }
                Player.Invoke(p.target, m, m.GetParameters().Length == 0 ? null : a);
            }
            foreach (Delegate d in m_runtime.ToList())
            {
                try { d.DynamicInvoke(args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }
    }

    [Serializable] public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => m_runtime.Add(call);
        public void Invoke() => InvokeAll(new object[0]);
    }
    [Serializable] public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => m_runtime.Add(call);
        public void Invoke(T0 arg0) => InvokeAll(new object[] { arg0 });
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Only four of Unity's trigger types are defined here, numbered as in Unity, where
    /// PointerEnter is 0 and PointerExit is 1.
    /// </summary>
    public enum EventTriggerType { PointerDown = 2, PointerUp = 3, PointerClick = 4, Drag = 5 }

    public class BaseEventData { }
    public class PointerEventData : BaseEventData
    {
        public Vector2 position;
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
        protected virtual void OnRectTransformDimensionsChange() { }
    }

    public class EventTrigger : MonoBehaviour
    {
        [Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }
        [Serializable] public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }
        public List<Entry> triggers = new List<Entry>();

        void Execute(EventTriggerType id, BaseEventData data)
        {
            foreach (Entry e in triggers.ToList()) if (e.eventID == id) e.callback.Invoke(data);
        }
        public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
        public virtual void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
        public virtual void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
    }

    public class EventSystem : UIBehaviour
    {
        /// <summary>
        /// Searched for on each read in this stub; Unity instead keeps a list of enabled event
        /// systems and returns the first of them.
        /// </summary>
        public static EventSystem current => FindObjectOfType<EventSystem>();
        /// <summary>Presses an object as a pointer would: down, up and click on its EventTriggers, then its Button or Toggle.</summary>
        public static void Press(GameObject target)
        {
            var data = new PointerEventData { position = Input.mousePosition };
            foreach (EventTrigger t in target.GetComponents<EventTrigger>()) t.OnPointerDown(data);
            foreach (EventTrigger t in target.GetComponents<EventTrigger>()) t.OnPointerUp(data);
            foreach (EventTrigger t in target.GetComponents<EventTrigger>()) t.OnPointerClick(data);
            UI.Selectable s = target.GetComponent<UI.Selectable>();
            if (s != null && s.IsInteractable() && s.isActiveAndEnabled) s.Press();
        }
    }
}

namespace UnityEngine.Audio { internal static class AudioNamespace { } }
namespace UnityEngine.Sprites { internal static class SpritesNamespace { } }

namespace UnityEngine.UI
{
    /// <summary>Keeps the colour a graphic is drawn with.</summary>
    public class CanvasRenderer : Component
    {
        Color m_color = Color.white;
        public Color GetColor() => m_color;
        public void SetAlpha(float a) { m_color.a = a; }
    }

    public abstract class Graphic : UIBehaviour
    {
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        public float alpha => color.a;
        /// <summary>
        /// Sets the alpha at once and ignores duration and ignoreTimeScale; Unity fades the
        /// renderer's alpha over the duration.
        /// </summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { canvasRenderer.SetAlpha(alpha); }
    }
    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        string m_text = "";
        public virtual string text { get { return m_text; } set { m_text = value ?? ""; } }
        public int fontSize = 14;
        /// <summary>
        /// Width is the character count times fontSize and height is fontSize per line, e.g.
        /// "ab\ncd" at 14 gives 70 by 28; Unity measures the font's glyphs instead.
        /// </summary>
        public float preferredWidth => m_text.Length * fontSize;
        public float preferredHeight => fontSize * (1 + m_text.Count(c => c == '\n'));
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
        public virtual bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera) => true;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
        public Rect uvRect = new Rect(0, 0, 1, 1);
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;
        public Image image { get { return targetGraphic as Image ?? GetComponent<Image>(); } set { targetGraphic = value; } }
        /// <summary>
        /// Only the interactable field is read; Unity also returns false when an enclosing
        /// CanvasGroup disallows interaction.
        /// </summary>
        public virtual bool IsInteractable() => interactable;
        /// <summary>
        /// Does nothing here; Unity's Select makes this the event system's selected object.
        /// </summary>
        public virtual void Select() { }
        /// <summary>What a click on it does.</summary>
        public virtual void Press() { }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public override void Press() => onClick.Invoke();
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        public ToggleGroup group;
        bool m_isOn;
        public bool isOn
        {
            get { return m_isOn; }
            set
            {
                if (m_isOn == value) return;
                m_isOn = value;
                if (value && group != null) foreach (Toggle t in group.Toggles.Where(t => t != this)) t.isOn = false;
                onValueChanged.Invoke(value);
            }
        }
        public override void Press()
        {
            if (m_isOn && group != null && !group.allowSwitchOff) return;
            isOn = !isOn;
        }
    }
    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;
        internal IEnumerable<Toggle> Toggles => FindObjectsOfType<Toggle>().Where(t => t.group == this);
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        /// <summary>
        /// These are plain fields here, so changing minValue, maxValue or wholeNumbers leaves value
        /// as it is until it is set again; in Unity those setters clamp value again.
        /// </summary>
        public float minValue = 0f, maxValue = 1f;
        public bool wholeNumbers;
        float m_value;
        public float value
        {
            get { return m_value; }
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumbers) v = Mathf.Round(v);
                if (v == m_value) return;
                m_value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Scrollbar : Selectable
    {
        [Serializable] public class ScrollEvent : UnityEvent<float> { }
        public ScrollEvent onValueChanged = new ScrollEvent();
        float m_value;
        public float size = 0.2f;
        public float value { get { return m_value; } set { float v = Mathf.Clamp01(value); if (v == m_value) return; m_value = v; onValueChanged.Invoke(v); } }
    }

    public class Dropdown : Selectable
    {
        [Serializable] public class OptionData
        {
            public string text;
            public Sprite image;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        public DropdownEvent onValueChanged = new DropdownEvent();
        public List<OptionData> options = new List<OptionData>();
        public Text captionText;
        int m_value;
        public int value
        {
            get { return m_value; }
            set
            {
                int v = options.Count == 0 ? 0 : Mathf.Clamp(value, 0, options.Count - 1);
                if (v == m_value) return;
                m_value = v;
                RefreshShownValue();
                onValueChanged.Invoke(v);
            }
        }
        public void AddOptions(List<OptionData> o) { options.AddRange(o); RefreshShownValue(); }
        public void AddOptions(List<string> o) { options.AddRange(o.Select(s => new OptionData(s))); RefreshShownValue(); }
        public void RefreshShownValue() { if (captionText != null) captionText.text = options.Count > m_value ? options[m_value].text : ""; }
    }

    public class InputField : Selectable
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        public SubmitEvent onEndEdit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public int characterLimit;
        public Text textComponent;
        string m_text = "";
        public string text
        {
            get { return m_text; }
            set
            {
                string v = value ?? "";
                if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
                if (v == m_text) return;
                m_text = v;
                if (textComponent != null) textComponent.text = v;
                onValueChanged.Invoke(v);
            }
        }
        /// <summary>The player types a text and ends the edit.</summary>
        public void Type(string value) { text = value; onEndEdit.Invoke(m_text); }
    }

    public class ScrollRect : UIBehaviour
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        public RectTransform content;
        public bool horizontal = true, vertical = true;
        public Scrollbar horizontalScrollbar;
        Vector2 m_pos;
        public Vector2 normalizedPosition { get { return m_pos; } set { m_pos = value; onValueChanged.Invoke(value); } }
        public float verticalNormalizedPosition { get { return m_pos.y; } set { normalizedPosition = new Vector2(m_pos.x, value); } }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        /// <summary>
        /// Empty in this stub, so no children are measured or placed; Unity's layout groups compute
        /// their children's sizes and positions.
        /// </summary>
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
    }
    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize = new Vector2(100, 100);
        public Vector2 spacing;
        public int constraintCount = 2;
    }

    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution = new Vector2(1280, 720);
        public float matchWidthOrHeight;
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
    }

    /// <summary>A mesh as a stream of vertices, three to a triangle.</summary>
    public class VertexHelper
    {
        readonly List<UIVertex> m_vertices = new List<UIVertex>();
        public void Clear() { m_vertices.Clear(); }
        public void GetUIVertexStream(List<UIVertex> stream) { stream.Clear(); stream.AddRange(m_vertices); }
        public void AddUIVertexTriangleStream(List<UIVertex> verts) { m_vertices.AddRange(verts); }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        public abstract void ModifyMesh(VertexHelper vh);
    }
    public class Shadow : BaseMeshEffect
    {
        public Vector2 effectDistance = new Vector2(1, -1);
        /// <summary>
        /// Leaves the mesh unchanged, and Outline inherits this; Unity's Shadow adds an offset,
        /// tinted copy of the vertices, and Outline adds four such copies.
        /// </summary>
        public override void ModifyMesh(VertexHelper vh) { }
    }
    public class Outline : Shadow { }
}
