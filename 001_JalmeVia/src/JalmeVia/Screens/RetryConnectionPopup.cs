/*
 * Shows a countdown popup while the device manager tries to reconnect to a lost device. Awake
 * starts the countdown and subscribes to the global device-connected event. OnInit, when given an
 * SPopupConfig, switches the device manager to connect-to-address mode. Update lowers the timer
 * each frame and fires the animator trigger once it runs out. A device connecting restores the
 * lobby, rejoins the match and closes the popup with Cancel, while Leave closes it and broadcasts
 * leaving the match. Either way, closing resets auto-connect mode and address and unsubscribes.
 */
using JalmeVia.GameManagement;
using GarraRel.Bluetooth.Device;
using GarraRel.Screens;
using ToolkitEvent;
using UnityEngine;
using UnityEngine.UI;
using GarraRel.Utility;
using Utility.Unity;

namespace JalmeVia.Screens
{
    /// <summary>
    /// Counts down while waiting for the lost device to reconnect; a device connecting rejoins the
    /// match.
    /// </summary>
    public class RetryConnectionPopup : BasePopup
    {
        /// <summary>
        /// Seconds of countdown; Update subtracts Time.deltaTime from it.
        /// </summary>
        private const float CONNECTION_TIMEOUT = 10f;
        /// <summary>
        /// Hashed once so SetTrigger takes an int rather than hashing the trigger name on every
        /// call.
        /// </summary>
        private static readonly int CONNECTION_LOST_TRIGGER = Animator.StringToHash("Connection Lost");

        public struct SPopupConfig
        {
            /// <summary>
            /// A null value leaves the device manager's AutoConnectAddress as it was.
            /// </summary>
            public string AddressToReconnect;
        }

        [SerializeField] private Button m_BtnLeave;
        [SerializeField] private TMPro.TextMeshProUGUI m_TxtCountdown;
        [SerializeField] private Animator m_ContentAnimator;

        private float mRemainingTime;
        /// <summary>
        /// Latch so the Connection Lost trigger fires on one frame only, not on every frame after
        /// the timer passes zero.
        /// </summary>
        private bool mTimeExpired;
        private string mAddressToReconnect;

        private void Awake()
        {
            this.ValidateMissingLink(m_BtnLeave);
            this.ValidateMissingLink(m_ContentAnimator);

            mRemainingTime = CONNECTION_TIMEOUT;
            // The "0" format rounds, so the initial 10 shows "10" and a value of 9.6 also shows
            // "10".
            m_TxtCountdown.text = mRemainingTime.ToString("0");

            // Removed once the popup closes.
            MonoSingleton<EventManager>.Instance.AddListener<DeviceInfo>(EGlobalEvent.OnDeviceConnected, OnDeviceConnected);
        }

        private void Update()
        {
            // The last decrement can take the timer a little below zero; the next frame then takes
            // the else branch.
            if (mRemainingTime > 0f)
            {
                mRemainingTime -= Time.deltaTime;
                m_TxtCountdown.text = mRemainingTime.ToString("0");
            }
            else if (!mTimeExpired)
            {
                mTimeExpired = true;
                // Only the animation changes here; the popup stays open and the device-connected
                // listener stays active, so a later reconnect still rejoins.
                m_ContentAnimator.SetTrigger(CONNECTION_LOST_TRIGGER);
            }
        }

        protected override void OnInit(object aParameter)
        {
            if (aParameter is SPopupConfig)
            {
                SPopupConfig popupConfig = (SPopupConfig)aParameter;
                // Auto-connect to the lost device is turned on only when the config is passed;
                // without its address, the car picked last is the one connected to.
                MonoSingleton<DeviceManager>.Instance.AutoConnectionMode = EAutoConnectionMode.ConnectToAddress;
                if (popupConfig.AddressToReconnect != null)
                {
                    MonoSingleton<DeviceManager>.Instance.AutoConnectAddress = popupConfig.AddressToReconnect;
                }
            }

            // The Leave result is the value OnPopupClosed casts back to ECustomPopupButton.
            InitButtons(new SPopupButton
            {
                mButton = m_BtnLeave,
                mActionResult = ECustomPopupButton.Leave
            });
        }

        protected override void OnAfterShow()
        {
            // Close all generic popups
            PopupHelper.CloseAllGenericPopups();
        }

        protected override void OnPopupClosed(object aResult)
        {
            // Reset on every close path, Leave or reconnect, so the device manager stops
            // auto-connecting once the popup is gone.
            MonoSingleton<DeviceManager>.Instance.AutoConnectionMode = EAutoConnectionMode.None;
            MonoSingleton<DeviceManager>.Instance.AutoConnectAddress = null;
            MonoSingleton<EventManager>.Instance.RemoveListener<DeviceInfo>(EGlobalEvent.OnDeviceConnected, OnDeviceConnected);

            if ((ECustomPopupButton)aResult == ECustomPopupButton.Leave)
            {
                MonoSingleton<GameManager>.Instance.BroadcastLeaveMatch(false);
            }
        }

        /// <summary>
        /// Reacts to any device connecting; the address is not compared here. The lobby is restored
        /// before rejoining, and closing with Cancel runs the cleanup in OnPopupClosed without
        /// broadcasting a leave.
        /// </summary>
        private void OnDeviceConnected(DeviceInfo aDevice)
        {
            MonoSingleton<GameManager>.Instance.BroadcastRestoreLobby(MonoSingleton<GameManager>.Instance.Lobby);
            MonoSingleton<GameManager>.Instance.BroadcastRejoinMatch();
            OnUserActionResult(ECustomPopupButton.Cancel);
        }
    }
}
