using JalmeVia.Bluetooth.Debugging;
using ToolkitUI.ScreenManagement;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeVia.Screens
{
    /// <summary>
    /// The bar over the app's screens: it opens the settings, and shows or hides the device
    /// monitor.
    /// </summary>
    public class TopBarScreen : BaseScreen
    {
        [SerializeField]
        private Button m_BtnSettings;

        [SerializeField]
        private Button m_BtnDeviceMonitor;

        protected override void OnAfterShow()
        {
            base.OnAfterShow();
            m_BtnSettings.onClick.AddListener(OnBtnSettingsClicked);
            m_BtnDeviceMonitor.onClick.AddListener(DeviceMonitor.ToggleDisplay);
        }

        protected override void OnBeforeHide()
        {
            m_BtnSettings.onClick.RemoveListener(OnBtnSettingsClicked);
            m_BtnDeviceMonitor.onClick.RemoveListener(DeviceMonitor.ToggleDisplay);
            base.OnBeforeHide();
        }

        private void OnBtnSettingsClicked()
        {
            ScreenManager.Instance.ShowPopupWithParameter(EScreen.Settings, null);
        }
    }
}
