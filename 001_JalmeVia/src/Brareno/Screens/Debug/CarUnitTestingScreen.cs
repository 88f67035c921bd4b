using JalmeVia.Bluetooth.Debugging;
using JalmeVia.Screens;

namespace Brareno.Screens.Debug
{
    /// <summary>
    /// Tests the connected car by hand: the device monitor's packets and buttons, shown while the
    /// screen is.
    /// </summary>
    public class CarUnitTestingScreen : BaseAppScreen
    {
        protected override void OnAfterShow()
        {
            SetMonitorDisplayed(true);
            base.OnAfterShow();
        }

        protected override void OnBeforeHide()
        {
            SetMonitorDisplayed(false);
            base.OnBeforeHide();
        }

        private static void SetMonitorDisplayed(bool aDisplayed)
        {
            DeviceMonitor lMonitor = FindObjectOfType<DeviceMonitor>();
            if (lMonitor != null)
                lMonitor.m_DisplayDebugGUI = aDisplayed;
        }
    }
}
