/*
 * Labels and values sit in two lists set together, and SelectedIndex points into both, its label
 * shown in one text. The buttons go through Step, which wraps round and fires
 * SelectedIndexChanged; SetOptions and the SelectedValue setter go through Select, which fires
 * nothing.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JalmeVia.Screens.Components
{
    /// <summary>
    /// A choice among labelled values, stepped round by its previous and next buttons. Only those
    /// steps report the change; a value set from code that is not among the options leaves the
    /// choice as it was.
    /// </summary>
    public class OptionCarousel : MonoBehaviour
    {
        public UnityEvent<int> SelectedIndexChanged = new UnityEvent<int>();

        [SerializeField] private Button m_BtnPrevious;
        [SerializeField] private Button m_BtnNext;
        [SerializeField] private TMPro.TextMeshProUGUI m_TxtOption;

        private List<string> mLabels = new List<string>();
        private List<object> mValues = new List<object>();

        public int SelectedIndex { get; private set; }

        public object SelectedValue
        {
            // With no options there is no value, so null, whatever SelectedIndex holds.
            get { return mValues.Count == 0 ? null : mValues[SelectedIndex]; }
            set
            {
                // object.Equals lets a null value match a null option; with duplicates, the first
                // match wins.
                int lIndex = mValues.FindIndex(v => Equals(v, value));
                if (lIndex >= 0)
                    Select(lIndex);
            }
        }

        private void Awake()
        {
            m_BtnPrevious.onClick.AddListener(() => Step(-1));
            m_BtnNext.onClick.AddListener(() => Step(1));
        }

        public void SetOptions<T>(IEnumerable<string> aLabels, IEnumerable<T> aValues)
        {
            mLabels = aLabels.ToList();
            mValues = aValues.Cast<object>().ToList();
            // The old index is kept where it fits: index 4 with three new values becomes 2; with
            // none it becomes 0.
            Select(System.Math.Clamp(SelectedIndex, 0, System.Math.Max(0, mValues.Count - 1)));
        }

        private void Step(int aDirection)
        {
            if (mValues.Count == 0)
                return;
            // Adding the count keeps the sum from going negative: at 0 with three values, a step
            // back gives (0 - 1 + 3) % 3 = 2.
            Select((SelectedIndex + aDirection + mValues.Count) % mValues.Count);
            SelectedIndexChanged.Invoke(SelectedIndex);
        }

        private void Select(int aIndex)
        {
            SelectedIndex = aIndex;
            // Values without a label show empty text.
            m_TxtOption.text = aIndex < mLabels.Count ? mLabels[aIndex] : "";
        }
    }
}
