/*
 * Wraps a toggle, an icon and a name label. Name reads and writes the label text directly, and the
 * toggle's changes are forwarded through onSelectedChanged.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JalmeVia.Screens.Components
{
    /// <summary>
    /// One choice of a selection list: an id, a name, an icon and the toggle that selects it.
    /// </summary>
    public class SelectionItem : MonoBehaviour
    {
        public class SelectedChangedEvent : UnityEvent<bool>
        {
        }

        [SerializeField]
        private Toggle m_Toggle;

        [SerializeField]
        private Image m_Icon;

        [SerializeField]
        private TextMeshProUGUI m_TxtName;

        /// <summary>
        /// Created with the object, so listeners can subscribe before Awake; they receive events
        /// only once Awake has hooked the toggle.
        /// </summary>
        public readonly SelectedChangedEvent onSelectedChanged = new SelectedChangedEvent();

        /// <summary>
        /// Only stored here for the caller; nothing in this class reads it.
        /// </summary>
        public int Id { get; set; }

        public string Name
        {
            get { return m_TxtName.text; }
            set { m_TxtName.text = value; }
        }

        public Toggle Toggle
        {
            get { return m_Toggle; }
        }

        private void Awake()
        {
            m_Toggle.onValueChanged.AddListener(aIsOn => onSelectedChanged.Invoke(aIsOn));
        }

        public void SetIcon(Sprite aIcon)
        {
            m_Icon.sprite = aIcon;
        }
    }
}
