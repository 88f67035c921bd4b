/*
 * A Unity Button that carries a serialized id of type T and routes clicks to the overridable
 * OnClick, wired in Awake and removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GarraRel.UI
{
    public abstract class BaseSmartButton<T> : Button
    {
        [SerializeField] private T m_ButtonId;

        /// <summary>
        /// Static fields are per closed generic type, so every subclass using the same T shares one
        /// registry, while a different T gets another; it is created on the first read of Registry.
        /// </summary>
        private static ButtonRegistry<T> mRegistry;

        public static ButtonRegistry<T> Registry
        {
            get { return mRegistry ?? (mRegistry = new ButtonRegistry<T>()); }
        }

        public T ButtonId
        {
            get { return m_ButtonId; }
            set { m_ButtonId = value; }
        }

        protected override void Awake()
        {
            base.Awake();
            onClick.AddListener(OnClick);
        }

        protected override void Start()
        {
        }

        protected override void OnDestroy()
        {
            onClick.RemoveListener(OnClick);
        }

        protected virtual void OnClick()
        {

        }
    }
}
