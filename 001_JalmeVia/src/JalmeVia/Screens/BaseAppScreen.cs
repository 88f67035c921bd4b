using ToolkitUI.ScreenManagement;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeVia.Screens
{
    /// <summary>
    /// A screen of the app whose back button goes back through the screen history.
    /// </summary>
    public abstract class BaseAppScreen : BaseScreen
    {
        [SerializeField]
        protected Button m_BtnBack;

        protected override void OnAfterShow()
        {
            base.OnAfterShow();
            if (m_BtnBack != null)
                m_BtnBack.onClick.AddListener(OnBtnBackClicked);
        }

        protected override void OnBeforeHide()
        {
            if (m_BtnBack != null)
                m_BtnBack.onClick.RemoveListener(OnBtnBackClicked);
            base.OnBeforeHide();
        }

        /// <summary>
        /// The back key does what the back button does while the button shows; a back button that
        /// cannot be pressed now keeps the key.
        /// </summary>
        protected override bool OnApplicationBack()
        {
            if (m_BtnBack == null || !m_BtnBack.gameObject.activeInHierarchy)
                return base.OnApplicationBack();
            if (m_BtnBack.IsInteractable())
                m_BtnBack.onClick.Invoke();
            return true;
        }

        private void OnBtnBackClicked()
        {
            ScreenManager.Instance.Back();
        }
    }
}
