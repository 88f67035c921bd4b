using ToolkitUI.ScreenManagement;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeVia.Screens
{
    /// <summary>
    /// The bar over the app's screens; its button opens the settings.
    /// </summary>
    public class TopBarScreen : BaseScreen
    {
        [SerializeField]
        private Button m_BtnSettings;

        protected override void OnAfterShow()
        {
            base.OnAfterShow();
            m_BtnSettings.onClick.AddListener(OnBtnSettingsClicked);
        }

        protected override void OnBeforeHide()
        {
            m_BtnSettings.onClick.RemoveListener(OnBtnSettingsClicked);
            base.OnBeforeHide();
        }

        private void OnBtnSettingsClicked()
        {
            ScreenManager.Instance.ShowPopupWithParameter(EScreen.Settings, null);
        }
    }
}
