/*
 * Shows the settings popup, toggles the device monitor and opens or toggles the cheats from three
 * buttons whose listeners are added when the bar shows and removed before it hides, so showing it
 * again adds no second handler.
 */
using Brareno.Screens.Debug;
using JalmeVia.Bluetooth.Debugging;
using ToolkitUI.ScreenManagement;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeVia.Screens
{
    /// <summary>
    /// The bar over the app's screens: it opens the settings, shows or hides the device monitor,
    /// and opens the cheats, or shows or hides their menu once open.
    /// </summary>
    public class TopBarScreen : BaseScreen
    {
        [SerializeField]
        private Button m_BtnSettings;

        [SerializeField]
        private Button m_BtnDeviceMonitor;

        [SerializeField]
        private Button m_BtnCheats;

        protected override void OnAfterShow()
        {
            base.OnAfterShow();
            m_BtnSettings.onClick.AddListener(OnBtnSettingsClicked);
            // The same static method group is given to AddListener and RemoveListener; both make
            // equal delegates, so the removal finds it.
            m_BtnDeviceMonitor.onClick.AddListener(DeviceMonitor.ToggleDisplay);
            m_BtnCheats.onClick.AddListener(OnBtnCheatsClicked);
        }

        protected override void OnBeforeHide()
        {
            m_BtnSettings.onClick.RemoveListener(OnBtnSettingsClicked);
            m_BtnDeviceMonitor.onClick.RemoveListener(DeviceMonitor.ToggleDisplay);
            m_BtnCheats.onClick.RemoveListener(OnBtnCheatsClicked);
            base.OnBeforeHide();
        }

        private void OnBtnCheatsClicked()
        {
            // Once the cheats screen exists, the button only shows or hides its menu rather than
            // opening it again.
            if (ScreenManager.Instance.HaveScreen(EScreen.Cheats))
                ScreenDebugCheats.ToggleCheats();
            else
                ScreenManager.Instance.Show(EScreen.Cheats);
        }

        private void OnBtnSettingsClicked()
        {
            // The settings popup is opened with a null parameter.
            ScreenManager.Instance.ShowPopupWithParameter(EScreen.Settings, null);
        }
    }
}
