/*
 * Lists the devices the manager knows, refreshes the list on each scan result, and resolves when
 * the player picks a car, a car connects, or the popup is closed. Every path ends in the config's
 * callback with an address or null. Listeners registered in OnInit are removed in OnBeforeHide.
 */
using System;
using System.Collections.Generic;
using GarraRel.Bluetooth.Device;
using GarraRel.Screens;
using TMPro;
using ToolkitEvent;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeVia.Screens
{
    /// <summary>
    /// The cars found, one button each (Car1, Car2...) labelled with the car's name. The car picked,
    /// or the one that connected meanwhile, or nothing when closed, goes to the callback.
    /// </summary>
    public class CarConnectSelectionPopup : BasePopup
    {
        public struct SPopupConfig
        {
            public Action<string> mResultCallback;
        }

        [SerializeField]
        private RectTransform m_List;

        [SerializeField]
        private Button m_CarButtonTemplate;

        [SerializeField]
        private Button m_BtnClose;

        private readonly List<Button> mCarButtons = new List<Button>();

        protected override void OnInit(object aParameter)
        {
            m_CarButtonTemplate.gameObject.SetActive(false);
            // Closing reports a null result, which reaches the callback as null.
            InitButtons(new SPopupButton { mButton = m_BtnClose, mActionResult = null });
            // aParameter must be an SPopupConfig or the cast throws; a missing callback is
            // skipped.
            mUserActionCallback = aResult => ((SPopupConfig)aParameter).mResultCallback?.Invoke(aResult as string);
            EventManager.Instance.AddListener<IList<DeviceInfo>>(EGlobalEvent.OnDeviceScanResults, ShowCars);
            EventManager.Instance.AddListener<DeviceInfo>(EGlobalEvent.OnDeviceConnected, OnDeviceConnected);
            ShowCars(DeviceManager.Instance.GetDevices());
        }

        protected override void OnBeforeHide()
        {
            EventManager.Instance.RemoveListener<IList<DeviceInfo>>(EGlobalEvent.OnDeviceScanResults, ShowCars);
            EventManager.Instance.RemoveListener<DeviceInfo>(EGlobalEvent.OnDeviceConnected, OnDeviceConnected);
            base.OnBeforeHide();
        }

        private void ShowCars(IList<DeviceInfo> aDevices)
        {
            // lIndex counts valid devices only, so skipped entries take no button and no name
            // number; the third valid device gets "Car3".
            int lIndex = 0;
            foreach (DeviceInfo lDevice in aDevices)
            {
                if (!lDevice.IsValid())
                    continue;
                // A button is created only when there are more valid devices than buttons made so
                // far; existing ones are reused by index.
                if (lIndex == mCarButtons.Count)
                {
                    Button lNew = Instantiate(m_CarButtonTemplate, m_List);
                    lNew.name = "Car" + (lIndex + 1);
                    lNew.gameObject.SetActive(true);
                    mCarButtons.Add(lNew);
                }
                Button lButton = mCarButtons[lIndex++];
                lButton.GetComponentInChildren<TMP_Text>().text = lDevice.Name;
                InitButtons(new SPopupButton { mButton = lButton, mActionResult = lDevice.Address });
            }
        }

        private void OnDeviceConnected(DeviceInfo aDevice)
        {
            // A car that connects while the popup is open ends it as if that car had been picked.
            OnUserActionResult(aDevice.Address);
        }
    }
}
