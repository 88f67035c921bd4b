// Stand-in for Unity's UI packages (UnityEngine.Events, EventSystems, UI, TextMesh Pro) and the canvas. Nothing is drawn; the components keep their state. Not the engine.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> mListeners = new List<Delegate>();

        /// <summary>
        /// Only listeners added from code exist in this stub, whereas Unity events also hold
        /// persistent listeners set in the Inspector, which RemoveAllListeners leaves in place.
        /// </summary>
        public void RemoveAllListeners()
        {
            mListeners.Clear();
        }

        internal void Add(Delegate aListener)
        {
            mListeners.Add(aListener);
        }

        internal void Remove(Delegate aListener)
        {
            int lIndex = mListeners.LastIndexOf(aListener);
            if (lIndex >= 0)
                mListeners.RemoveAt(lIndex);
        }

        /// <summary>
        /// Stand-in only: how many listeners the event has now.
        /// </summary>
        public int ListenerCount
        {
            get { return mListeners.Count; }
        }

        protected void InvokeAll(params object[] aArgs)
        {
            foreach (Delegate lListener in mListeners.ToArray())
                lListener.DynamicInvoke(aArgs);
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction aCall) { Add(aCall); }
        public void RemoveListener(UnityAction aCall) { Remove(aCall); }
        public void Invoke()
        {
            foreach (UnityAction lListener in mListeners.ToArray())
                lListener();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> aCall) { Add(aCall); }
        public void RemoveListener(UnityAction<T0> aCall) { Remove(aCall); }
        public void Invoke(T0 aArg0)
        {
            foreach (UnityAction<T0> lListener in mListeners.ToArray())
                lListener(aArg0);
        }
    }

    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> aCall) { Add(aCall); }
        public void RemoveListener(UnityAction<T0, T1> aCall) { Remove(aCall); }
        public void Invoke(T0 aArg0, T1 aArg1)
        {
            foreach (UnityAction<T0, T1> lListener in mListeners.ToArray())
                lListener(aArg0, aArg1);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class AbstractEventData
    {
        public bool used { get; private set; }
        public void Use() { used = true; }
    }

    public class BaseEventData : AbstractEventData
    {
    }

    /// <summary>
    /// This stub's event data is built with no arguments, unlike Unity, whose constructor takes the
    /// EventSystem; in both, button starts as Left.
    /// </summary>
    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left,
            Right,
            Middle
        }

        public InputButton button { get; set; }
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void Start() { }
        protected virtual void OnDestroy() { }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
    }

    public enum EventTriggerType
    {
        PointerEnter,
        PointerExit,
        PointerDown,
        PointerUp,
        PointerClick
    }

    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        [SerializeField]
        List<Entry> m_Delegates = new List<Entry>();

        public List<Entry> triggers
        {
            get { return m_Delegates; }
            set { m_Delegates = value; }
        }

        /// <summary>
        /// Stand-in only: what a click on this object raises.
        /// </summary>
        public void OnPointerClick(PointerEventData aEventData)
        {
            foreach (Entry lEntry in m_Delegates.Where(e => e.eventID == EventTriggerType.PointerClick).ToArray())
                lEntry.callback.Invoke(aEventData);
        }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField]
        Color m_Color = Color.white;

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField]
        Sprite m_Sprite;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField]
        Texture m_Texture;

        public Texture texture
        {
            get { return m_Texture; }
            set { m_Texture = value; }
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField]
        protected string m_Text = "";

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField]
        bool m_Interactable = true;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        /// <summary>
        /// A CanvasGroup above that is not interactable makes the control not interactable either.
        /// </summary>
        public virtual bool IsInteractable()
        {
            for (Transform lCurrent = transform; lCurrent != null && m_Interactable; lCurrent = lCurrent.parent)
            {
                CanvasGroup lGroup = lCurrent.GetComponent<CanvasGroup>();
                if (lGroup != null && !lGroup.interactable)
                    return false;
            }
            return m_Interactable;
        }

        public virtual void OnPointerDown(PointerEventData aEventData) { }
        public virtual void OnPointerUp(PointerEventData aEventData) { }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField]
        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }

        /// <summary>
        /// A click counts only on an active, interactable button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData aEventData)
        {
            if (aEventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable())
                return;
            m_OnClick.Invoke();
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff { get; set; }

        internal readonly List<Toggle> mToggles = new List<Toggle>();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField]
        bool m_IsOn;

        [SerializeField]
        ToggleGroup m_Group;

        public ToggleEvent onValueChanged = new ToggleEvent();

        /// <summary>
        /// A change raises onValueChanged; turning one toggle of a group on turns the others off.
        /// </summary>
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                    return;
                if (!value && m_Group != null && !m_Group.allowSwitchOff && m_Group.mToggles.All(t => t == this || !t || !t.isOn))
                    return;
                m_IsOn = value;
                if (value && m_Group != null)
                {
                    foreach (Toggle lOther in m_Group.mToggles.ToArray())
                    {
                        if (lOther != this && lOther)
                            lOther.SetOffInGroup();
                    }
                }
                onValueChanged.Invoke(value);
            }
        }

        void SetOffInGroup()
        {
            if (!m_IsOn)
                return;
            m_IsOn = false;
            onValueChanged.Invoke(false);
        }

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                m_Group?.mToggles.Remove(this);
                m_Group = value;
                m_Group?.mToggles.Add(this);
            }
        }

        protected override void Awake()
        {
            if (m_Group != null && !m_Group.mToggles.Contains(this))
                m_Group.mToggles.Add(this);
        }

        public virtual void OnPointerClick(PointerEventData aEventData)
        {
            if (aEventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable())
                return;
            isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField]
        float m_Value;

        [SerializeField]
        float m_MinValue;

        [SerializeField]
        float m_MaxValue = 1f;

        [SerializeField]
        bool m_WholeNumbers;

        public SliderEvent onValueChanged = new SliderEvent();

        public float minValue { get { return m_MinValue; } set { m_MinValue = value; } }
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; } }
        public bool wholeNumbers { get { return m_WholeNumbers; } set { m_WholeNumbers = value; } }

        /// <summary>
        /// Clamped to the range; a change raises onValueChanged.
        /// </summary>
        public float value
        {
            get { return m_Value; }
            set
            {
                float lValue = Mathf.Clamp(value, m_MinValue, m_MaxValue);
                if (m_WholeNumbers)
                    lValue = (float)Math.Round(lValue);
                if (lValue == m_Value)
                    return;
                m_Value = lValue;
                onValueChanged.Invoke(lValue);
            }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        [SerializeField]
        RectTransform m_Content;

        [SerializeField]
        RectTransform m_Viewport;

        [SerializeField]
        bool m_Horizontal;

        [SerializeField]
        bool m_Vertical = true;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        /// <summary>
        /// A plain stored number starting at 1 in this stub, with no tie to content or viewport,
        /// unlike Unity, where reading it measures the content against the viewport and setting it
        /// moves the content.
        /// </summary>
        public float verticalNormalizedPosition { get; set; } = 1f;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField]
        RectOffset m_Padding = new RectOffset();

        public RectOffset padding
        {
            get { return m_Padding; }
            set { m_Padding = value; }
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Empty body in this stub, so no layout is computed, unlike Unity, which recalculates the
        /// layout of the given root and the layout elements under it at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform aLayoutRoot)
        {
        }
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Top = 258,
        TopRight = 260,
        Left = 513,
        Center = 514,
        Right = 516,
        Justified = 520
    }

    public abstract class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
        [UnityEngine.SerializeField]
        protected string m_text = "";

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? ""; }
        }

        public TextAlignmentOptions alignment { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public float planeDistance { get; set; } = 100f;
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
        public Camera worldCamera { get; set; }

        /// <summary>
        /// Empty in this stub, whereas Unity makes every canvas update its content right away.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public bool interactable { get; set; } = true;
    }

    public sealed class Camera : Behaviour
    {
    }

    public class Renderer : Component
    {
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
    }

    public class Collider : Component
    {
    }

    public class Collider2D : Behaviour
    {
    }

    public class BoxCollider2D : Collider2D
    {
    }
}
