/*
 * Runs the life cycle of a single Bluetooth LE device connection: scanning, connecting,
 * authenticating, checking firmware, over-the-air upgrade, and disconnecting. Public calls such as
 * ScanForDevices, ConnectTo and Disconnect do not act directly. They queue commands, and Update
 * runs those commands once the manager is ready. A StateMachine, whose enter, update and exit
 * handlers are registered in Init, drives the steps. BLE bridge callbacks mostly just set fields
 * such as mConnectedDeviceAddress, mDeviceDiscoveryComplete and mOtaUpgradeStatus, which the state
 * update handlers then poll each frame. Discovered devices are kept in mDevices and mDeviceMap.
 * Results go out through C# events and the global EventManager.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using GarraRel.Bluetooth.Core;
using GarraRel.Bluetooth.Device.Validations;
using GarraRel.Utility.Extensions;
using I2.Loc;
using MCPP;
using JalmeVia.Debugging;
using JalmeVia.Device;
using JalmeVia.Device.Extensions;
using JalmeVia.GameManagement.Extensions;
using JalmeVia.Platform;
using ToolkitEvent;
using ToolkitUI;
using ToolkitUI.ScreenManagement;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using Utility.Unity;

namespace GarraRel.Bluetooth.Device
{
	public class DeviceManager : MonoSingleton<DeviceManager>
	{
		private const string TAG = "DeviceManager";

		/// <summary>
		/// Seconds between device-list refreshes while scanning, enforced through
		/// ShouldCheckDevices.
		/// </summary>
		private const float DEVICES_CHECK_INTERVAL = 1f;

		/// <summary>
		/// Seconds spent in Disconnected before an automatic rescan is queued, when
		/// AutoReconnectIfLost is set.
		/// </summary>
		private const float MINIMUM_DISCONNECTED_TIME_DELAY = 3f;

		/// <summary>
		/// Seconds allowed in Connecting, and again in Connected, before the connection is dropped.
		/// </summary>
		private const float CONNECTION_TIMEOUT = 5f;

		/// <summary>
		/// Seconds spent in Disconnecting before the device is released and the state moves on to
		/// Disconnected.
		/// </summary>
		private const float DISCONNECTION_TIMEOUT = 2f;

		/// <summary>
		/// Seconds to wait for a release-info reply, once it has been requested, before giving up
		/// and going to ConnectedAndReady.
		/// </summary>
		private const float VERSION_CHECK_TIMEOUT = 3f;

		/// <summary>
		/// Values are cast to int and compared with mStateMachine.State. The usual path runs
		/// Scanning, Connecting, Connected, Authenticating, VersionCheck, then VersionUpgrade or
		/// ConnectedAndReady, and drops end in Disconnecting or Disconnected. Update forces
		/// BluetoothDisabled whenever the adapter reports off.
		/// </summary>
		public enum EState
		{
			Initializing,
			BluetoothDisabled,
			Idle,
			Scanning,
			Connecting,
			Connected,
			Authenticating,
			VersionCheck,
			VersionUpgrade,
			ConnectedAndReady,
			Disconnecting,
			Disconnected
		}

		/// <summary>
		/// Passed to FirstOtaUpdateFailed. NotEnoughCarBattery is sent only for the battery check;
		/// every other failure is sent as UnknownFailure.
		/// </summary>
		public enum EOtaErrorCode
		{
			None,
			UnknownFailure,
			NotEnoughCarBattery
		}

		/// <summary>
		/// Set by the OTA bridge callbacks and by the download coroutine. StartOtaUpgradeAsync
		/// polls it while it is Started, and EndOtaUpgrade resets it to None.
		/// </summary>
		private enum EOtaUpgradeStatus
		{
			None,
			Started,
			Completed,
			NotEnoughBattery,
			Aborted,
			Failed
		}

		/// <summary>
		/// A queued operation. Update runs it and removes it only when CanExecute is true; a
		/// command that is not runnable stays in the queue.
		/// </summary>
		private abstract class DeviceManagerCommand
		{
			protected readonly DeviceManager mDeviceManager;

			protected bool mCanExecute = true;

			public virtual bool CanExecute => mCanExecute;

			protected DeviceManagerCommand(DeviceManager aDeviceManager)
			{
				mDeviceManager = aDeviceManager;
			}

			/// <summary>
			/// One-way switch: once set, nothing here sets mCanExecute back to false.
			/// </summary>
			public void NotifyCanExecute()
			{
				mCanExecute = true;
			}

			public abstract void Execute();
		}

		/// <summary>
		/// Starts blocked, so a scan waits until OnPermissionRequestResponseBeforeScan unblocks it.
		/// Timeout is kept so that an aborted scan can be reissued with the same value.
		/// </summary>
		private class ScanDevicesCommand : DeviceManagerCommand
		{
			public byte Timeout { get; private set; }

			public ScanDevicesCommand(DeviceManager aDeviceManager, byte aTimeout)
				: base(aDeviceManager)
			{
				Timeout = aTimeout;
				mCanExecute = false;
			}

			public override void Execute()
			{
				mDeviceManager.ScanForDevicesInternal(Timeout);
			}
		}

		private class StopScanDevicesCommand : DeviceManagerCommand
		{
			public StopScanDevicesCommand(DeviceManager aDeviceManager)
				: base(aDeviceManager)
			{
			}

			public override void Execute()
			{
				mDeviceManager.StopScanInternal();
			}
		}

		private class ConnectionCommand : DeviceManagerCommand
		{
			private readonly string mAddress;

			public ConnectionCommand(DeviceManager aDeviceManager, string aAddress)
				: base(aDeviceManager)
			{
				mAddress = aAddress;
			}

			public override void Execute()
			{
				mDeviceManager.ConnectToInternal(mAddress);
			}
		}

		private class DisconnectionCommand : DeviceManagerCommand
		{
			public DisconnectionCommand(DeviceManager aDeviceManager)
				: base(aDeviceManager)
			{
			}

			public override void Execute()
			{
				mDeviceManager.DisconnectInternal();
			}
		}

		/// <summary>
		/// FIFO queue of commands. The Command Queue API methods lock on the list itself.
		/// </summary>
		private readonly List<DeviceManagerCommand> mPendingCommands = new List<DeviceManagerCommand>();

		/// <summary>
		/// Device list handed out by GetDevices, sorted by DeviceInfo.DefaultRssiComparer after
		/// each refresh. A stale device leaves this list but stays in mDeviceMap.
		/// </summary>
		private readonly List<DeviceInfo> mDevices = new List<DeviceInfo>();

		/// <summary>
		/// Lookup by address. An entry is added together with its mDevices entry, and this map
		/// keeps devices that have dropped out of the list.
		/// </summary>
		private readonly Dictionary<string, DeviceInfo> mDeviceMap = new Dictionary<string, DeviceInfo>();

		private BluetoothManager mBluetoothManager;

		private BLE mBLE;

		private bool mInitialized;

		/// <summary>
		/// Set by ConnectTo before the command runs. It is cleared on entering Scanning and when
		/// Connected finds the device. While set, it blocks auto-connect and stops OnScanEnded from
		/// returning to Idle.
		/// </summary>
		private bool mConnectingToDevice;

		/// <summary>
		/// Set by the BLE DiscoveryEnded callback and consumed once in OnConnectedUpdate to build
		/// the robot.
		/// </summary>
		private bool mDeviceDiscoveryComplete;

		/// <summary>
		/// Address of the connect in progress; the Connecting timeout disconnects this address.
		/// </summary>
		private string mConnectingDeviceAddress;

		/// <summary>
		/// Written by OnDeviceConnected. Scanning and Connecting poll it to move on to Connected,
		/// and ReleaseConnectedDevice clears it.
		/// </summary>
		private string mConnectedDeviceAddress;

		/// <summary>
		/// Address reported to DeviceDisconnected listeners when Disconnected is entered.
		/// </summary>
		private string mDisconnectedDeviceAddress;

		/// <summary>
		/// The DeviceInfo held while connected. ReleaseConnectedDevice disposes it and sets it to
		/// null.
		/// </summary>
		private DeviceInfo mConnectedDevice;

		private float mLastDevicesCheckTime;

		private float mConnectionStateStartTime;

		private float mDisconnectionStateStartTime;

		private float mCheckVersionStateStartTime;

		/// <summary>
		/// Maximum age of a known device's last scan result for it to stay listed. It is derived
		/// from m_ScanPingLatencyToleranceTime in Init and OnValidate.
		/// </summary>
		private TimeSpan mScanPingLatencyTolerance = TimeSpan.Zero;

		/// <summary>
		/// Set when the list gains or drops entries, and on init. GetDevices clears it.
		/// </summary>
		private bool mIsDevicesDirty;

		/// <summary>
		/// Counts denials over the manager's lifetime. On platforms other than iOS, the second and
		/// later denials send the user to app settings.
		/// </summary>
		private int mFailedPermissionRequests;

		/// <summary>
		/// Set when the user is sent to system or app settings. Resuming the app then retries the
		/// scan.
		/// </summary>
		private bool mWaitingForUserToAllowScan;

		private bool mWasConnectedBeforeApplicationPause;

		private EPermissionRequestResult mLocationPermission;

		/// <summary>
		/// True once GetNextReleaseInfo has been issued. It keeps the request from being sent again
		/// on each frame and arms the version-check timeout.
		/// </summary>
		private bool mRequestingNextReleaseInfo;

		/// <summary>
		/// Set when the version-check timeout fires, so that a late release-info reply is ignored.
		/// </summary>
		private bool mSkipNextReleaseUpdate;

		/// <summary>
		/// Kept so that starting the upgrade again stops the earlier run first.
		/// </summary>
		private System.Collections.IEnumerator mStartOtaUpgradeCoroutine;

		private EOtaUpgradeStatus mOtaUpgradeStatus;

		/// <summary>
		/// True only for an upgrade from the bundled package, and gates the FirstOtaUpdate events.
		/// </summary>
		private bool mFirstTimeOta;

		/// <summary>
		/// Filled in by OnReceiveReleaseInfo. Its payload URL, key and signature feed the download.
		/// </summary>
		private ReleaseInfo mReceivedReleaseInfo;

		private readonly object mDevicesLock = new object();

		/// <summary>
		/// Stops OnDisconnectedUpdate from queuing a scan on every frame. ScanForDevicesInternal
		/// clears it.
		/// </summary>
		private bool mWaitingForScan;

		private readonly StateMachine mStateMachine = new StateMachine();

		/// <summary>
		/// Set in OnInitializingEnter and again in OnBridgeReady. Update runs queued commands, and
		/// RefreshCurrentDevices reads the BLE list, only while it is true.
		/// </summary>
		public bool IsReady { get; private set; }

		public bool DevicesChanged => mIsDevicesDirty;

		[SerializeField]
		private EAutoConnectionMode m_AutoConnectMode = EAutoConnectionMode.ConnectToFirst;

		public EAutoConnectionMode AutoConnectionMode
		{
			get
			{
				return m_AutoConnectMode;
			}
			set
			{
				m_AutoConnectMode = value;
			}
		}

		/// <summary>
		/// In ConnectToAddress mode, TryAutoConnect connects only to a device whose address matches
		/// this value exactly.
		/// </summary>
		public string AutoConnectAddress { get; set; }

		public string AutoConnectUsn { get; set; }

		/// <summary>
		/// Read in Disconnected: true schedules a rescan after MINIMUM_DISCONNECTED_TIME_DELAY, and
		/// false moves to Idle.
		/// </summary>
		[SerializeField]
		private bool m_AutoReconnectIfLost = true;

		public bool AutoReconnectIfLost
		{
			get
			{
				return m_AutoReconnectIfLost;
			}
			set
			{
				m_AutoReconnectIfLost = value;
			}
		}

		/// <summary>
		/// In seconds. FormerlySerializedAs keeps values that were saved under the older field
		/// name.
		/// </summary>
		[FormerlySerializedAs("m_PingLatencyToleranceTime")]
		[SerializeField]
		private float m_ScanPingLatencyToleranceTime = 3f;

		public string LastKnownDeviceUsn { get; set; }

		/// <summary>
		/// Auto-connect is allowed only when no device is held, none is being connected, and the
		/// mode is not None.
		/// </summary>
		private bool AllowNewConnection
		{
			get
			{
				if (mConnectedDevice == null && !mConnectingToDevice)
				{
					return AutoConnectionMode != EAutoConnectionMode.None;
				}
				return false;
			}
		}

		public event Action ReadyState;

		public event Action ScanStarted;

		public event Action ScanEnded;

		public event Action<DeviceInfo> DeviceConnected;

		public event Action<string> DeviceDisconnected;

		public event Action<byte[]> NotificationReceived;

		public event Action BluetoothEnabled;

		public event Action BluetoothDisabled;

		public event Action FirstOtaUpdateStarted;

		public event Action FirstOtaUpdateCompleted;

		public event Action<EOtaErrorCode> FirstOtaUpdateFailed;

		public event Action<EPermissionRequestResult, bool> LocationPermissionResultReceived;

		public bool IsConnectedToDevice => mConnectedDevice != null;

		public bool IsConnectingOrConnected
		{
			get
			{
				if (!mConnectingToDevice)
				{
					return mConnectedDevice != null;
				}
				return true;
			}
		}

		/// <summary>
		/// The device can be configured before the ConnectedAndReady state is reached, for instance
		/// during Authenticating or VersionCheck, so this can be true earlier than that state.
		/// </summary>
		public bool IsConnectedAndReady
		{
			get
			{
				if (mConnectedDevice != null)
				{
					return mConnectedDevice.IsConfiguredSuccessfully;
				}
				return false;
			}
		}

		public bool IsConnectingToDevice => mConnectingToDevice;

		public DeviceInfo ConnectedDevice => mConnectedDevice;

		/// <summary>
		/// Optional. When it is null, VersionCheck goes straight to ConnectedAndReady.
		/// </summary>
		public IFirmwareVersionValidator FirmwareVersionValidator { get; set; }

		/// <summary>
		/// Optional. When it is null, the pre-upgrade battery check is skipped.
		/// </summary>
		public IDeviceBatteryValidator DeviceBatteryValidator { get; set; }

		private BluetoothManager BluetoothManager
		{
			get
			{
				if (mBluetoothManager != null)
				{
					return mBluetoothManager;
				}
				return mBluetoothManager = MonoSingleton<BluetoothManager>.Instance;
			}
		}

		private BLE BLE
		{
			get
			{
				if (mBLE != null)
				{
					return mBLE;
				}
				return mBLE = BluetoothManager.GetBLE();
			}
		}

		/// <summary>
		/// Reading this has a side effect: a true result restarts the interval. For example, with
		/// the last check at 9.1 and the time now 10.2, 1.1 ≥ 1, so it returns true and stores
		/// 10.2, and a second read in the same frame returns false.
		/// </summary>
		private bool ShouldCheckDevices
		{
			get
			{
				if (Time.time - mLastDevicesCheckTime >= DEVICES_CHECK_INTERVAL)
				{
					mLastDevicesCheckTime = Time.time;
					return true;
				}
				return false;
			}
		}

		private bool IsConnectionStateTimeTooLong
		{
			get
			{
				// The window restarts on entering Connecting and again on entering Connected.
				if (Time.time - mConnectionStateStartTime >= CONNECTION_TIMEOUT)
				{
					return true;
				}
				return false;
			}
		}

		private bool IsDisconnectionStateTimeTooLong
		{
			get
			{
				if (Time.time - mDisconnectionStateStartTime >= DISCONNECTION_TIMEOUT)
				{
					return true;
				}
				return false;
			}
		}

		private bool IsVersionCheckStateTimeTooLong
		{
			get
			{
				// It is checked only while a release-info request is outstanding.
				if (Time.time - mCheckVersionStateStartTime >= VERSION_CHECK_TIMEOUT)
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Runs the state handlers first, then the adapter check, then the command queue, so
		/// commands queued during this frame run after the state handlers in this same Update.
		/// Commands wait while IsReady is false.
		/// </summary>
		private void Update()
		{
			mStateMachine.Update();
			// Polls the adapter on each frame, as well as reacting to the AdapterOff event.
			if (mInitialized && IsReady && mStateMachine.State != (int)EState.BluetoothDisabled && !BLE.IsBluetoothEnabled())
			{
				mStateMachine.ChangeState(EState.BluetoothDisabled);
			}
			if (!IsReady)
			{
				return;
			}
			int i = 0;
			while (i < mPendingCommands.Count)
			{
				DeviceManagerCommand command = mPendingCommands[i];
				if (command.CanExecute)
				{
					mPendingCommands.RemoveAt(i);
					command.Execute();
					// The command has already been removed, so the index steps back to keep the
					// next command from being skipped. For example, with queue [A, B] and A
					// runnable, A is removed, B moves to index 0, and the decrement followed by
					// the increment visits index 0 again.
					i--;
				}
				i++;
			}
		}

		/// <summary>
		/// Unhooks the bridge handlers only if a BLE instance was ever fetched, then clears the
		/// device lists, disposes the held device and clears the state machine.
		/// </summary>
		private void OnDestroy()
		{
			if (mBLE != null)
			{
				mBLE.BridgeReady -= OnBridgeReady;
				mBLE.ScanEnded -= OnScanEnded;
				mBLE.Disconnected -= OnDeviceDisconnected;
				mBLE.Connected -= OnDeviceConnected;
				mBLE.DiscoveryEnded -= OnDeviceDiscoveryEnded;
				mBLE.AdapterOn -= OnBluetoothAdapterOn;
				mBLE.AdapterOff -= OnBluetoothAdapterOff;
				mBLE.EncryptDecryptFailed -= OnEncryptDecryptFailed;
				mBLE = null;
			}
			lock (mDevicesLock)
			{
				mDevices.Clear();
				mDeviceMap.Clear();
			}
			ReleaseConnectedDevice();
			mStateMachine.Clear();
		}

		private void LateUpdate()
		{
			mStateMachine.LateUpdate();
		}

		private void OnValidate()
		{
			mScanPingLatencyTolerance = TimeSpan.FromSeconds(m_ScanPingLatencyToleranceTime);
		}

		/// <summary>
		/// On pause, records whether a device was ready. On resume, a user who was sent to settings
		/// gets a rescan after the coroutine's default one-second delay. Otherwise, a connection
		/// lost during the pause is announced.
		/// </summary>
		private void OnApplicationPause(bool aIsPaused)
		{
			if (aIsPaused)
			{
				mWasConnectedBeforeApplicationPause = IsConnectedAndReady;
			}
			else if (mWaitingForUserToAllowScan && !IsConnectingOrConnected)
			{
				mWaitingForUserToAllowScan = false;
				StartCoroutine(DelayedScanForDevices(0));
			}
			else if (mWasConnectedBeforeApplicationPause && !IsConnectingOrConnected)
			{
				// IsConnectingOrConnected is false here, so mConnectedDevice is null and the event
				// carries null.
				MonoSingleton<EventManager>.Instance.DispatchAsync(EGlobalEvent.OnDeviceDisconnected, mConnectedDevice);
			}
		}

		#region State Machine

		/// <summary>
		/// Handlers must be registered before the first ChangeState so that Initializing finds its
		/// enter handler. The tolerance is derived here as well because OnValidate runs only in the
		/// editor.
		/// </summary>
		protected override void Init()
		{
			// The validators are components beside the manager.
			FirmwareVersionValidator = GetComponent<IFirmwareVersionValidator>();
			DeviceBatteryValidator = GetComponent<IDeviceBatteryValidator>();
			mStateMachine.Register(EState.Initializing, EStateAction.OnEnter, OnInitializingEnter);
			mStateMachine.Register(EState.BluetoothDisabled, EStateAction.OnEnter, OnBluetoothDisabledEnter);
			mStateMachine.Register(EState.Idle, EStateAction.Update, OnIdleUpdate);
			mStateMachine.Register(EState.Scanning, EStateAction.OnEnter, OnScanningEnter);
			mStateMachine.Register(EState.Scanning, EStateAction.Update, OnScanningUpdate);
			mStateMachine.Register(EState.Scanning, EStateAction.OnExit, OnScanningExit);
			mStateMachine.Register(EState.Connecting, EStateAction.OnEnter, OnConnectingEnter);
			mStateMachine.Register(EState.Connecting, EStateAction.Update, OnConnectingUpdate);
			mStateMachine.Register(EState.Connected, EStateAction.OnEnter, OnConnectedEnter);
			mStateMachine.Register(EState.Connected, EStateAction.Update, OnConnectedUpdate);
			mStateMachine.Register(EState.Authenticating, EStateAction.OnEnter, OnAuthenticatingEnter);
			mStateMachine.Register(EState.Authenticating, EStateAction.OnExit, OnAuthenticatingExit);
			mStateMachine.Register(EState.VersionCheck, EStateAction.OnEnter, OnVersionCheckEnter);
			mStateMachine.Register(EState.VersionCheck, EStateAction.Update, OnVersionCheckUpdate);
			mStateMachine.Register(EState.VersionUpgrade, EStateAction.OnEnter, OnVersionUpgradeEnter);
			mStateMachine.Register(EState.VersionUpgrade, EStateAction.Update, OnVersionUpgradeUpdate);
			mStateMachine.Register(EState.ConnectedAndReady, EStateAction.OnEnter, OnConnectedAndReadyEnter);
			mStateMachine.Register(EState.ConnectedAndReady, EStateAction.Update, OnConnectedAndReadyUpdate);
			mStateMachine.Register(EState.Disconnecting, EStateAction.OnEnter, OnDisconnectingEnter);
			mStateMachine.Register(EState.Disconnecting, EStateAction.Update, OnDisconnectingUpdate);
			mStateMachine.Register(EState.Disconnected, EStateAction.OnEnter, OnDisconnectedEnter);
			mStateMachine.Register(EState.Disconnected, EStateAction.Update, OnDisconnectedUpdate);
			mStateMachine.ChangeState(EState.Initializing, aFlushCommand: false);
			mStateMachine.StateChanged += delegate
			{
			};
			mScanPingLatencyTolerance = TimeSpan.FromSeconds(m_ScanPingLatencyToleranceTime);
		}

		/// <summary>
		/// Hooks the bridge events for the whole session. Disconnected and ScanEnded are hooked per
		/// connection and per scan elsewhere. No transition follows, so scanning starts only from a
		/// ScanForDevices call.
		/// </summary>
		private void OnInitializingEnter()
		{
			BluetoothManager.InitializeConnection(bShouldAutoConnect: true);
			BLE.BridgeReady += OnBridgeReady;
			BLE.Connected += OnDeviceConnected;
			BLE.DiscoveryEnded += OnDeviceDiscoveryEnded;
			BLE.AdapterOn += OnBluetoothAdapterOn;
			BLE.AdapterOff += OnBluetoothAdapterOff;
			BLE.EncryptDecryptFailed += OnEncryptDecryptFailed;
			IsReady = true;
			mIsDevicesDirty = true;
			lock (mDevicesLock)
			{
				mDevices.Clear();
				mDeviceMap.Clear();
			}
			mInitialized = true;
		}

		/// <summary>
		/// Drops the held device without passing through Disconnecting or Disconnected.
		/// Disconnected is unhooked first, so a late bridge disconnect does not push the state
		/// machine on.
		/// </summary>
		private void OnBluetoothDisabledEnter()
		{
			this.BluetoothDisabled.SafeInvoke();
			if (mConnectedDevice != null)
			{
				BLE.Disconnected -= OnDeviceDisconnected;
				mConnectedDevice.IsConnected = false;
				MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnDeviceDisconnected, mConnectedDevice);
				ReleaseConnectedDevice();
			}
		}

		private void OnIdleUpdate()
		{
		}

		/// <summary>
		/// The immediate refresh can start an auto-connect before the first one-second tick.
		/// </summary>
		private void OnScanningEnter()
		{
			mConnectingToDevice = false;
			RefreshCurrentDevices();
		}

		/// <summary>
		/// A connection reported by the bridge moves straight to Connected, even when no ConnectTo
		/// went through Connecting. Otherwise the list is refreshed and published at most once per
		/// DEVICES_CHECK_INTERVAL.
		/// </summary>
		private void OnScanningUpdate()
		{
			if (!string.IsNullOrEmpty(mConnectedDeviceAddress))
			{
				mStateMachine.ChangeState(EState.Connected);
			}
			else if (ShouldCheckDevices)
			{
				RefreshCurrentDevices();
				MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnDeviceScanResults, GetDevices());
			}
		}

		/// <summary>
		/// Removes the ScanEnded hook added in ScanForDevicesInternal. Exceptions thrown by
		/// listeners are swallowed.
		/// </summary>
		private void OnScanningExit()
		{
			BLE.ScanEnded -= OnScanEnded;
			if (this.ScanEnded != null)
			{
				try
				{
					this.ScanEnded();
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Disconnected is hooked here and unhooked in OnDisconnectedEnter.
		/// </summary>
		private void OnConnectingEnter()
		{
			BLE.Disconnected += OnDeviceDisconnected;
			mConnectionStateStartTime = Time.time;
			mDeviceDiscoveryComplete = false;
		}

		/// <summary>
		/// Waits until the bridge has reported the address and the device appears in the list, even
		/// after a forced refresh. If CONNECTION_TIMEOUT passes first, the pending address is
		/// disconnected.
		/// </summary>
		private void OnConnectingUpdate()
		{
			if (!string.IsNullOrEmpty(mConnectedDeviceAddress))
			{
				DeviceInfo device = GetDeviceOrUpdate(mConnectedDeviceAddress);
				if (device != null)
				{
					mStateMachine.ChangeState(EState.Connected);
					return;
				}
			}
			if (IsConnectionStateTimeTooLong)
			{
				DisconnectInternal(mConnectingDeviceAddress);
			}
		}

		/// <summary>
		/// Restarts the timeout, so discovery and configuration get their own CONNECTION_TIMEOUT.
		/// If the device is not in the list, nothing is held, and OnConnectedUpdate then
		/// disconnects. A device that is pending DFU skips firmware selection and notification
		/// hookup.
		/// </summary>
		private void OnConnectedEnter()
		{
			mConnectionStateStartTime = Time.time;
			DeviceInfo device = GetDeviceOrUpdate(mConnectedDeviceAddress);
			if (device == null)
			{
				return;
			}
			mConnectingToDevice = false;
			if (!device.IsDfuPending())
			{
				FirmwareInformation.SetCurrent(FirmwareVersions.FindByService(device.Services));
				BluetoothManager.RegisterCharacteristicChangedHandler(FirmwareInformation.MainControlService_Notify, OnDeviceNotification);
			}
			device.IsConnected = true;
			mConnectedDevice = device;
			device.Initialize();
			device.RssiChanged += OnConnectedRssiChanged;
			if (this.DeviceConnected != null)
			{
				try
				{
					this.DeviceConnected(device);
				}
				catch (Exception)
				{
				}
			}
			// Publishes the starting signal strength. Later changes arrive through
			// OnConnectedRssiChanged.
			MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnDeviceSignalStrengthChanged, device.Rssi);
		}

		/// <summary>
		/// Runs in this order on each frame: build the robot once discovery ends, wait for the
		/// robot, divert a DFU-pending device to VersionUpgrade, then update the device until it is
		/// configured. An MCPP device then authenticates; any other goes straight to
		/// VersionUpgrade, skipping VersionCheck. All of this must finish within
		/// CONNECTION_TIMEOUT.
		/// </summary>
		private void OnConnectedUpdate()
		{
			DeviceInfo connectedDevice = mConnectedDevice;
			if (connectedDevice == null)
			{
				DisconnectInternal();
				return;
			}
			if (IsConnectionStateTimeTooLong)
			{
				DisconnectInternal(mConnectedDeviceAddress);
				return;
			}
			if (mDeviceDiscoveryComplete)
			{
				connectedDevice.InitializeRobot(mConnectedDeviceAddress, mBLE);
				mDeviceDiscoveryComplete = false;
			}
			if (connectedDevice.Robot == null)
			{
				return;
			}
			if (connectedDevice.IsDfuPending())
			{
				mStateMachine.ChangeState(EState.VersionUpgrade);
				return;
			}
			connectedDevice.Update();
			if (!connectedDevice.IsConfiguredSuccessfully)
			{
				return;
			}
			if (connectedDevice.IsMcppEnabled())
			{
				mStateMachine.ChangeState(EState.Authenticating);
			}
			else
			{
				mStateMachine.ChangeState(EState.VersionUpgrade);
			}
		}

		/// <summary>
		/// Begins a callback chain in which each handler hooks the next: read the factory key,
		/// authenticate, write the session key, then session registered moves to VersionCheck. This
		/// state has no timeout of its own.
		/// </summary>
		private void OnAuthenticatingEnter()
		{
			mBLE.ReadCharacteristicEnded += OnReadFactoryKey;
			mBLE.ReadCharacteristic(mConnectedDeviceAddress, FirmwareInformation.FactoryKey_UUID);
		}

		/// <summary>
		/// Unhooks all three chain handlers, so that leaving mid-chain drops any late callbacks.
		/// </summary>
		private void OnAuthenticatingExit()
		{
			if (mBLE != null)
			{
				mBLE.ReadCharacteristicEnded -= OnReadFactoryKey;
				mBLE.AuthenticationEnded -= OnAuthenticationEnded;
				mBLE.SessionRegistered -= OnSessionRegistered;
			}
		}

		/// <summary>
		/// Resets the release-request flags and the timer, then asks the validator for the version.
		/// The answer is polled in OnVersionCheckUpdate.
		/// </summary>
		private void OnVersionCheckEnter()
		{
			DeviceInfo connectedDevice = mConnectedDevice;
			if (connectedDevice == null)
			{
				DisconnectInternal();
				return;
			}
			if (FirmwareVersionValidator == null)
			{
				mStateMachine.ChangeState(EState.ConnectedAndReady);
				return;
			}
			mSkipNextReleaseUpdate = false;
			mCheckVersionStateStartTime = Time.time;
			mRequestingNextReleaseInfo = false;
			FirmwareVersionValidator.RequestVersion();
		}

		/// <summary>
		/// Waits for the validator's Version. Devices without MCPP are decided locally. MCPP
		/// devices go to ready when offline or when they have no comparable version, and otherwise
		/// request release info. The validator is disposed once a decision is made, and the request
		/// flag keeps this branch from running again.
		/// </summary>
		private void OnVersionCheckUpdate()
		{
			DeviceInfo connectedDevice = mConnectedDevice;
			if (connectedDevice == null)
			{
				DisconnectInternal();
			}
			else if (FirmwareVersionValidator == null)
			{
				mStateMachine.ChangeState(EState.ConnectedAndReady);
			}
			else if (FirmwareVersionValidator.Version != null && !mRequestingNextReleaseInfo)
			{
				if (!connectedDevice.IsMcppEnabled())
				{
					if (!FirmwareVersionValidator.CheckVersionUpdateRequired())
					{
						mStateMachine.ChangeState(EState.ConnectedAndReady);
					}
					else
					{
						mStateMachine.ChangeState(EState.VersionUpgrade);
					}
				}
				else if (Application.internetReachability == NetworkReachability.NotReachable)
				{
					mStateMachine.ChangeState(EState.ConnectedAndReady);
				}
				else
				{
					string currentVersionString = connectedDevice.GetComparableVersion();
					if (currentVersionString == null)
					{
						mStateMachine.ChangeState(EState.ConnectedAndReady);
					}
					else
					{
						MCPPKit.Shared.OnReceiveReleaseInfo += OnReceiveReleaseInfo;
						string apid = "YOUR_MCPP_PLATFORM_ID";
						string id = "YOUR_MCPP_PRODUCT_ID";
						// The cheat flag selects which release channel tag is queried.
						string tag = (Cheats.EnableTestReleaseEnvironment ? "fwp45-test" : "fwp45-production");
						mRequestingNextReleaseInfo = true;
						MCPPKit.Shared.GetNextReleaseInfo(apid, id, tag, currentVersionString);
					}
				}
				FirmwareVersionValidator.Dispose();
			}
			else if (mRequestingNextReleaseInfo && IsVersionCheckStateTimeTooLong)
			{
				mSkipNextReleaseUpdate = true;
				mStateMachine.ChangeState(EState.ConnectedAndReady);
			}
		}

		/// <summary>
		/// A DFU-pending device upgrades at once. Otherwise an OK-only popup is shown, and the
		/// upgrade starts when it is confirmed.
		/// </summary>
		private void OnVersionUpgradeEnter()
		{
			if (mConnectedDevice.IsDfuPending())
			{
				StartOtaUpgradeCoroutine();
				return;
			}
			PopupHelper.PromptGenericPopup(EScreen.Popup_Generic_FirmwareUpdateAvailable, EPopupButtons.OkOnly, "UI/POPUP/FirmwareUpdateAvailable/Title", "UI/POPUP/FirmwareUpdateAvailable/Desc", delegate
			{
				StartOtaUpgradeCoroutine();
			}, true, PopupHelper.PopupOpenBehaviour.Replace);
		}

		private void StartOtaUpgradeCoroutine()
		{
			if (mStartOtaUpgradeCoroutine != null)
			{
				StopCoroutine(mStartOtaUpgradeCoroutine);
			}
			mStartOtaUpgradeCoroutine = StartOtaUpgradeAsync(mConnectedDevice);
			StartCoroutine(mStartOtaUpgradeCoroutine);
		}

		/// <summary>
		/// The battery check runs only when the device is not pending DFU and a validator exists.
		/// It waits one second of real time, unaffected by timeScale, before reading the level.
		/// DFU-pending and non-MCPP devices use the bundled package; MCPP devices download from the
		/// release info. The coroutine then waits until the status leaves Started.
		/// </summary>
		private System.Collections.IEnumerator StartOtaUpgradeAsync(DeviceInfo aDevice)
		{
			if (!aDevice.IsDfuPending() && DeviceBatteryValidator != null)
			{
				DeviceBatteryValidator.RequestBatteryLevel();
				float endTime = Time.realtimeSinceStartup + 1f;
				while (Time.realtimeSinceStartup <= endTime)
				{
					yield return null;
				}
				if (!DeviceBatteryValidator.IsEnoughForOTAUpdate())
				{
					EndOtaUpgrade(EOtaUpgradeStatus.NotEnoughBattery);
					yield break;
				}
				DeviceBatteryValidator.Dispose();
			}
			InitiateOtaUpgrade(aDevice);
			if (aDevice.IsDfuPending() || !aDevice.IsMcppEnabled())
			{
				if (!StartFirstTimeOtaUpdate())
				{
					// Setting Failed here makes the wait loop below exit at once, so the failure
					// popup is shown.
					mOtaUpgradeStatus = EOtaUpgradeStatus.Failed;
				}
			}
			else
			{
				// Relies on mReceivedReleaseInfo having been set by OnReceiveReleaseInfo before
				// VersionUpgrade was entered.
				StartCoroutine(DownloadUpdatePackageBytes(mReceivedReleaseInfo.payloadURL, mReceivedReleaseInfo.signingKey, mReceivedReleaseInfo.signature));
			}
			while (mOtaUpgradeStatus == EOtaUpgradeStatus.Started)
			{
				yield return null;
			}
			EndOtaUpgrade(mOtaUpgradeStatus);
		}

		/// <summary>
		/// One-shot: it unhooks itself first. Test builds, unreleased versions, and replies missing
		/// a payload URL, key or signature all lead to ConnectedAndReady instead of an upgrade.
		/// </summary>
		private void OnReceiveReleaseInfo(ReleaseInfo info)
		{
			MCPPKit.Shared.OnReceiveReleaseInfo -= OnReceiveReleaseInfo;
			if (mSkipNextReleaseUpdate)
			{
				return;
			}
			if (info.version.Contains("test") || !info.released || info.payloadURL == null || info.signingKey == null || info.signature == null)
			{
				mStateMachine.ChangeState(EState.ConnectedAndReady);
				return;
			}
			mReceivedReleaseInfo = info;
			mStateMachine.ChangeState(EState.VersionUpgrade);
		}

		/// <summary>
		/// A network or HTTP error sets Failed. On success the bytes go to the bridge, and the
		/// status stays Started until an OTA callback reports the outcome.
		/// </summary>
		private System.Collections.IEnumerator DownloadUpdatePackageBytes(string payloadURL, string signingKey, byte[] signature)
		{
			UnityWebRequest www = UnityWebRequest.Get(payloadURL);
			yield return www.SendWebRequest();
			if (www.isNetworkError || www.isHttpError)
			{
				mOtaUpgradeStatus = EOtaUpgradeStatus.Failed;
				www.Dispose();
				yield break;
			}
			byte[] data = www.downloadHandler.data;
			www.Dispose();
			BLE.UploadOTAPackageBytes(mConnectedDeviceAddress, data, signingKey, signature);
		}

		/// <summary>
		/// Sets Started before hooking the OTA events, so the wait loop in StartOtaUpgradeAsync
		/// holds. The hooks are removed in EndOtaUpgrade.
		/// </summary>
		private void InitiateOtaUpgrade(DeviceInfo aDevice)
		{
			if (aDevice == null)
			{
				return;
			}
			if (!aDevice.IsDfuPending())
			{
				aDevice.StopAutoNotifications();
			}
			mOtaUpgradeStatus = EOtaUpgradeStatus.Started;
			PopupHelper.PromptGenericLoadingPopup(EScreen.Popup_Generic_Loading_FirmwareUpdateProgress, "UI/POPUP/FirmwareUpdateInProgress/Title", "UI/POPUP/FirmwareUpdateInProgress/Desc", PopupHelper.PopupOpenBehaviour.Enqueue);
			MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnLoadingStarted);
			BLE.OtaCompleted += OnOtaCompleted;
			BLE.OtaAborted += OnOtaAborted;
			BLE.OtaFailed += OnOtaFailed;
			BLE.OtaProgress += OnOtaProgress;
		}

		/// <summary>
		/// For each outcome, the popup's OK button disconnects and rescans. The status is reset and
		/// mFirstTimeOta cleared whatever the outcome, and the FirstOtaUpdate events fire only for
		/// a bundled-package upgrade.
		/// </summary>
		private void EndOtaUpgrade(EOtaUpgradeStatus aStatus)
		{
			Action<EPopupResult> onResult = delegate
			{
				DisconnectInternal();
				ScanForDevices(0);
			};
			MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnLoadingEnded);
			BLE.OtaProgress -= OnOtaProgress;
			BLE.OtaCompleted -= OnOtaCompleted;
			BLE.OtaAborted -= OnOtaAborted;
			BLE.OtaFailed -= OnOtaFailed;
			PopupHelper.CloseAllGenericPopups();
			if (aStatus == EOtaUpgradeStatus.Completed)
			{
				PopupHelper.PromptGenericPopup(EScreen.Popup_Generic_FirmwareUpdateCompleted, EPopupButtons.OkOnly, "UI/POPUP/FirmwareUpdateComplete/Title", "UI/POPUP/FirmwareUpdateComplete/Desc", onResult, false, PopupHelper.PopupOpenBehaviour.Enqueue);
				if (mFirstTimeOta)
				{
					this.FirstOtaUpdateCompleted.SafeInvoke();
				}
			}
			else if (aStatus == EOtaUpgradeStatus.Aborted)
			{
				PopupHelper.PromptGenericPopup(EScreen.Popup_Generic_FirmwareUpdateFailed, EPopupButtons.OkOnly, "UI/POPUP/FirmwareUpdateAborted/Title", "UI/POPUP/FirmwareUpdateAborted/Desc", onResult, false, PopupHelper.PopupOpenBehaviour.Enqueue);
				if (mFirstTimeOta)
				{
					this.FirstOtaUpdateFailed.SafeInvoke(EOtaErrorCode.UnknownFailure);
				}
			}
			else if (aStatus == EOtaUpgradeStatus.Failed)
			{
				PopupHelper.PromptGenericPopup(EScreen.Popup_Generic_FirmwareUpdateFailed, EPopupButtons.OkOnly, "UI/POPUP/FirmwareUpdateFailed/Title", "UI/POPUP/FirmwareUpdateFailed/Desc", onResult, false, PopupHelper.PopupOpenBehaviour.Enqueue);
				if (mFirstTimeOta)
				{
					this.FirstOtaUpdateFailed.SafeInvoke(EOtaErrorCode.UnknownFailure);
				}
			}
			else if (aStatus == EOtaUpgradeStatus.NotEnoughBattery)
			{
				PopupHelper.PromptGenericPopup(EScreen.Popup_Generic_FirmwareUpdateFailed, EPopupButtons.OkOnly, "UI/POPUP/CarBatteryTooLow/Title", "UI/POPUP/CarBatteryTooLow/Desc", onResult, false, PopupHelper.PopupOpenBehaviour.Enqueue);
				if (mFirstTimeOta)
				{
					this.FirstOtaUpdateFailed.SafeInvoke(EOtaErrorCode.NotEnoughCarBattery);
				}
			}
			mOtaUpgradeStatus = EOtaUpgradeStatus.None;
			mFirstTimeOta = false;
		}

		/// <summary>
		/// Progress is forwarded as it arrives. At 1 or above, the loading text changes to the
		/// rebooting message through the Dispatcher.
		/// </summary>
		private void OnOtaProgress(float aProgress)
		{
			MonoSingleton<EventManager>.Instance.DispatchAsync(EGlobalEvent.OnLoadingProgress, aProgress);
			if (aProgress >= 1f)
			{
				MonoSingleton<Dispatcher>.Instance.Dispatch(delegate
				{
					PopupGenericLoading screen = MonoSingleton<ScreenManager>.Instance.GetScreen<PopupGenericLoading>(EScreen.Popup_Generic_Loading_FirmwareUpdateProgress);
					if (screen != null)
					{
						screen.SetLoadingTextOverride(ScriptLocalization.Get("CONTENT/FIRMWAREUPDATE/Rebooting"));
					}
				});
			}
		}

		private void OnVersionUpgradeUpdate()
		{
		}

		/// <summary>
		/// The global connected event is sent only here, so listeners see a device only after
		/// authentication and the version or upgrade steps.
		/// </summary>
		private void OnConnectedAndReadyEnter()
		{
			MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnDeviceConnected, mConnectedDevice);
		}

		private void OnConnectedAndReadyUpdate()
		{
			if (mConnectedDevice != null)
			{
				mConnectedDevice.Update();
			}
		}

		/// <summary>
		/// Marks the device disconnected and announces it at once, while the bridge finishes the
		/// disconnect during DISCONNECTION_TIMEOUT.
		/// </summary>
		private void OnDisconnectingEnter()
		{
			mDisconnectionStateStartTime = Time.time;
			if (mConnectedDevice != null)
			{
				mConnectedDevice.IsConnected = false;
			}
			MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnDeviceDisconnected, mConnectedDevice);
		}

		/// <summary>
		/// After the timeout, the device is released, and the state moves to Disconnected unless
		/// the adapter has gone off in the meantime.
		/// </summary>
		private void OnDisconnectingUpdate()
		{
			if (IsDisconnectionStateTimeTooLong)
			{
				ReleaseConnectedDevice();
				if (mStateMachine.State != (int)EState.BluetoothDisabled)
				{
					mStateMachine.ChangeState(EState.Disconnected);
				}
			}
		}

		/// <summary>
		/// Removes the Disconnected hook added in OnConnectingEnter, tells listeners which address
		/// was lost, and restarts the timer that OnDisconnectedUpdate uses for its reconnect delay.
		/// </summary>
		private void OnDisconnectedEnter()
		{
			BLE.Disconnected -= OnDeviceDisconnected;
			if (this.DeviceDisconnected != null)
			{
				try
				{
					this.DeviceDisconnected(mDisconnectedDeviceAddress);
				}
				catch (Exception)
				{
				}
			}
			mDisconnectionStateStartTime = Time.time;
		}

		private void OnDisconnectedUpdate()
		{
			if (AutoReconnectIfLost)
			{
				// Waits MINIMUM_DISCONNECTED_TIME_DELAY after the drop. mWaitingForScan stops a new
				// scan being queued on every frame until ScanForDevicesInternal clears the flag.
				if (Time.time - mDisconnectionStateStartTime >= MINIMUM_DISCONNECTED_TIME_DELAY && !mWaitingForScan)
				{
					mWaitingForScan = true;
					ScanForDevices(0);
				}
			}
			else
			{
				mStateMachine.ChangeState(EState.Idle);
			}
		}

		#endregion

		#region Public Methods

		public bool IsBluetoothEnabled()
		{
			return BLE.IsBluetoothEnabled();
		}

		/// <summary>
		/// Does nothing while the adapter is off. The queued scan stays blocked until the
		/// permission callback unblocks it, drops it, or reschedules it.
		/// </summary>
		public void ScanForDevices(byte aTimeout)
		{
			if (BLE.IsBluetoothEnabled())
			{
				EnqueueCommand(new ScanDevicesCommand(this, aTimeout));
				MonoSingleton<NativeBridge>.Instance.RequestPermission(EPlatformPermission.Location, EPermissionRequestCode.LocationAccessForScan, OnPermissionRequestResponseBeforeScan, aShowAppInfoIfNeeded: true);
			}
		}

		public void StopScan()
		{
			EnqueueCommand(new StopScanDevicesCommand(this));
		}

		/// <summary>
		/// Returns a copy, so callers can hold it while later refreshes change the list.
		/// </summary>
		public IList<DeviceInfo> GetDevices()
		{
			mIsDevicesDirty = false;
			return mDevices.ToArray();
		}

		/// <summary>
		/// Sets the connecting flag and stops the bridge scan at once, before the queued command
		/// runs, so that auto-connect and the ScanEnded-to-Idle step cannot interfere in between.
		/// </summary>
		public void ConnectTo(string aAddress)
		{
			if (!BLE.IsBluetoothEnabled())
			{
				this.BluetoothDisabled.SafeInvoke();
				return;
			}
			mConnectingToDevice = true;
			BLE.StopScan();
			EnqueueCommand(new ConnectionCommand(this, aAddress));
		}

		public void Disconnect()
		{
			if (!BLE.IsBluetoothEnabled())
			{
				this.BluetoothDisabled.SafeInvoke();
				return;
			}
			EnqueueCommand(new DisconnectionCommand(this));
		}

		/// <summary>
		/// Returns null for an unknown address. Dictionary.TryGetValue throws on a null key, so
		/// aAddress must not be null.
		/// </summary>
		public DeviceInfo GetDevice(string aAddress)
		{
			DeviceInfo value;
			lock (mDevicesLock)
			{
				mDeviceMap.TryGetValue(aAddress, out value);
			}
			return value;
		}

		/// <summary>
		/// Does at most one refresh and one retry, and returns null if the address is still
		/// unknown.
		/// </summary>
		public DeviceInfo GetDeviceOrUpdate(string aAddress)
		{
			DeviceInfo device = GetDevice(aAddress);
			if (device == null)
			{
				RefreshCurrentDevices();
				device = GetDevice(aAddress);
			}
			return device;
		}

		/// <summary>
		/// Calls to this are compiled out unless UNITY_EDITOR is defined.
		/// </summary>
		[Conditional("UNITY_EDITOR")]
		public void EmulateReceivedNotification(byte[] aData)
		{
			OnDeviceNotification(aData);
		}

		/// <summary>
		/// Compiled in only with DEBUG_CHEAT. It fakes a configured device and broadcasts the
		/// connected event without going through the state machine's connection states.
		/// </summary>
		[Conditional("DEBUG_CHEAT")]
		public void EmulateConnectedDevice(DeviceInfo aDeviceInfo)
		{
			mConnectedDevice = aDeviceInfo;
			StopScan();
			mStateMachine.ChangeState(EState.Idle);
			mConnectedDevice.Battery = 1f;
			mConnectedDevice.Rssi = -40;
			mConnectedDevice.IsConfiguredSuccessfully = true;
			mConnectedDevice.IsConnected = true;
			MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnDeviceConnected, aDeviceInfo);
		}

		/// <summary>
		/// Like EmulateConnectedDevice, but leaves the device unconfigured, jumps to the chosen
		/// state and broadcasts nothing.
		/// </summary>
		[Conditional("DEBUG_CHEAT")]
		public void EmulateConnectingDevice(DeviceInfo aDeviceInfo, EState aJumpToState = EState.Idle)
		{
			mConnectedDevice = aDeviceInfo;
			StopScan();
			mStateMachine.ChangeState(aJumpToState);
			mConnectedDevice.Battery = 1f;
			mConnectedDevice.Rssi = -40;
			mConnectedDevice.IsConnected = true;
		}

		[Conditional("DEBUG_CHEAT")]
		public void EmulateDisconnectedDevice()
		{
			MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnDeviceDisconnected, mConnectedDevice);
			mConnectedDevice = null;
		}

		#endregion

		#region Command Handlers

		private void OnBridgeReady()
		{
			BLE.BridgeReady -= OnBridgeReady;
			IsReady = true;
		}

		public EPermissionRequestResult GetLocationPermissionResult()
		{
			return mLocationPermission;
		}

		/// <summary>
		/// Granted: if Android location services are needed but off, the scan is dropped and the
		/// user is prompted to enable them, and resuming the app retries the scan. Otherwise the
		/// scan is unblocked. Denied: the first denial, and every denial on iOS, retries after one
		/// second; later ones send the user to app settings. ShowUI: explains the need, then asks
		/// again.
		/// </summary>
		private void OnPermissionRequestResponseBeforeScan(EPermissionRequestResult aResult)
		{
			mLocationPermission = aResult;
			switch (aResult)
			{
			case EPermissionRequestResult.Granted:
			{
				bool needsLocation = CheckMobileNeedsLocationForBleScan();
				if (needsLocation)
				{
					AbortPendingCommand<ScanDevicesCommand>();
					mWaitingForUserToAllowScan = true;
					PopupHelper.PromptEnableRequiredFeaturePopup(EPlatformFeature.Location, delegate
					{
						MonoSingleton<NativeBridge>.Instance.OpenSystemSettings(ESystemSettingsSection.Location);
					}, PopupHelper.PopupOpenBehaviour.Enqueue);
				}
				else
				{
					SetPendingCommandCanExecute<ScanDevicesCommand>();
				}
				this.LocationPermissionResultReceived.SafeInvoke(aResult, needsLocation);
				break;
			}
			case EPermissionRequestResult.Denied:
				mFailedPermissionRequests++;
				if (mFailedPermissionRequests > 1 && Application.platform != RuntimePlatform.IPhonePlayer)
				{
					mWaitingForUserToAllowScan = true;
					PopupHelper.PromptNeedPermissionGotoAppSettingsPopup(EPermissionRequestCode.LocationAccessForScan, delegate
					{
						MonoSingleton<NativeBridge>.Instance.OpenAppSettings();
					});
				}
				else
				{
					PopupHelper.ForgetPromptedForRequest(EPermissionRequestCode.LocationAccessForScan);
					ScanDevicesCommand scanDevicesCommand = AbortPendingCommand<ScanDevicesCommand>();
					StartCoroutine(DelayedScanForDevices(scanDevicesCommand.Timeout));
				}
				this.LocationPermissionResultReceived.SafeInvoke(aResult, false);
				break;
			case EPermissionRequestResult.ShowUI:
				PopupHelper.PromptPermissionRequiredPopup(EPermissionRequestCode.LocationAccessForScan, delegate
				{
					MonoSingleton<NativeBridge>.Instance.RequestPermission(EPlatformPermission.Location, EPermissionRequestCode.LocationAccessForScan, OnPermissionRequestResponseBeforeScan, aShowAppInfoIfNeeded: false);
				}, PopupHelper.PopupOpenBehaviour.Enqueue);
				this.LocationPermissionResultReceived.SafeInvoke(aResult, false);
				break;
			}
		}

		/// <summary>
		/// Returns false when location is on or the platform is not Android. Listed model names map
		/// directly to their entry. Otherwise the first number after "Android" is read as the major
		/// version. For example, "Android OS 8.1.0 / API-27" gives 8, and 8 ≥ 7 gives true.
		/// "Android OS 6.0.1" gives false, and so does text that does not match.
		/// </summary>
		private bool CheckMobileNeedsLocationForBleScan()
		{
			if (Input.location.isEnabledByUser)
			{
				return false;
			}
			if (Application.platform != RuntimePlatform.Android)
			{
				return false;
			}
			Dictionary<string, bool> exemptModels = new Dictionary<string, bool>
			{
				{
					"Galaxy S6",
					false
				},
				{
					"Samsung Galaxy S7",
					false
				}
			};
			bool needsLocation;
			if (exemptModels.TryGetValue(SystemInfo.deviceName, out needsLocation))
			{
				return needsLocation;
			}
			Match match = new Regex("Android.*?([0-9]+)").Match(SystemInfo.operatingSystem);
			string majorVersionText = (match.Success ? match.Groups[1].Value : null);
			if (majorVersionText == null)
			{
				return false;
			}
			if (int.TryParse(majorVersionText, out var majorVersion))
			{
				return majorVersion >= 7;
			}
			return false;
		}

		/// <summary>
		/// The default one-second delay is used by the resume, adapter-on and denial retry paths.
		/// </summary>
		private System.Collections.IEnumerator DelayedScanForDevices(byte aTimeout, float aDelay = 1f)
		{
			yield return new WaitForSeconds(aDelay);
			ScanForDevices(aTimeout);
		}

		/// <summary>
		/// Clears mWaitingForScan so that OnDisconnectedUpdate can queue a later scan. It also
		/// clears both the bridge's and the local device lists, so every device is found afresh.
		/// </summary>
		private void ScanForDevicesInternal(byte aTimeout)
		{
			mWaitingForScan = false;
			if (this.ScanStarted != null)
			{
				try
				{
					this.ScanStarted();
				}
				catch (Exception)
				{
				}
			}
			BLE.ClearDevices();
			mDevices.Clear();
			mDeviceMap.Clear();
			BLE.ScanEnded += OnScanEnded;
			BLE.StartScan(aTimeout, GetScanFilter(FirmwareInformation.DEFAULT_INFORMATION_SERVICE_UUID, FirmwareInformation.DEFAULT_DFU_SERVICE_UUID, FirmwareInformation.SECURE_DFU_SERVICE_UUID));
			mStateMachine.ChangeState(EState.Scanning);
		}

		/// <summary>
		/// On Android no service filter is sent. Other platforms get the service UUIDs joined with
		/// "~".
		/// </summary>
		private string GetScanFilter(params string[] aFilters)
		{
			return (Application.platform == RuntimePlatform.Android) ? string.Empty : string.Join("~", aFilters.NonNulls());
		}

		/// <summary>
		/// Returns to Idle only from Scanning, so stopping a scan does not disturb a connection.
		/// With the adapter off it goes to BluetoothDisabled.
		/// </summary>
		private void StopScanInternal()
		{
			if (BLE.IsBluetoothEnabled())
			{
				BLE.StopScan();
				if (mStateMachine.State == (int)EState.Scanning)
				{
					mStateMachine.ChangeState(EState.Idle);
				}
			}
			else
			{
				mStateMachine.ChangeState(EState.BluetoothDisabled);
			}
		}

		private void ConnectToInternal(string aAddress)
		{
			BLE.StopScan();
			if (BLE.IsBluetoothEnabled())
			{
				mConnectingDeviceAddress = aAddress;
				BLE.Connect(aAddress, false);
				mStateMachine.ChangeState(EState.Connecting);
			}
		}

		/// <summary>
		/// Falls back to the connected address. With an address, the state goes to Disconnecting
		/// and waits for the bridge; with none, as when OnConnectedUpdate finds nothing held, it
		/// goes straight to Disconnected. The state is left alone in BluetoothDisabled, and the
		/// held device is released in every case.
		/// </summary>
		private void DisconnectInternal(string aAddress = null)
		{
			if (string.IsNullOrEmpty(aAddress))
			{
				aAddress = mConnectedDeviceAddress;
			}
			mDisconnectedDeviceAddress = aAddress;
			bool hasAddress = !string.IsNullOrEmpty(aAddress);
			if (hasAddress)
			{
				BLE.Disconnect(aAddress);
			}
			if (mStateMachine.State != (int)EState.BluetoothDisabled)
			{
				mStateMachine.ChangeState(hasAddress ? EState.Disconnecting : EState.Disconnected);
			}
			ReleaseConnectedDevice();
		}

		/// <summary>
		/// Uses the package bundled in StreamingAssets. When the path cannot be resolved, it
		/// returns false before mFirstTimeOta is set or FirstOtaUpdateStarted is raised.
		/// </summary>
		private bool StartFirstTimeOtaUpdate()
		{
			string fileName = "FWP45_App_SIGNED_MCPP_DFU_1.2.1.zip";
			string filePathFromStreamingAssets = UnityUtils.GetFilePathFromStreamingAssets(fileName);
			if (filePathFromStreamingAssets == null)
			{
				return false;
			}
			mFirstTimeOta = true;
			this.FirstOtaUpdateStarted.SafeInvoke();
			BLE.StartOtaUpdate(mConnectedDeviceAddress, filePathFromStreamingAssets);
			return true;
		}

		/// <summary>
		/// Each OTA result handler unhooks itself, and EndOtaUpgrade unhooks the rest.
		/// </summary>
		private void OnOtaFailed()
		{
			BLE.OtaFailed -= OnOtaFailed;
			mOtaUpgradeStatus = EOtaUpgradeStatus.Failed;
		}

		private void OnOtaAborted()
		{
			BLE.OtaAborted -= OnOtaAborted;
			mOtaUpgradeStatus = EOtaUpgradeStatus.Aborted;
		}

		private void OnOtaCompleted()
		{
			BLE.OtaCompleted -= OnOtaCompleted;
			mOtaUpgradeStatus = EOtaUpgradeStatus.Completed;
		}

		/// <summary>
		/// Ignored before the manager is ready. Otherwise it raises BluetoothEnabled through the
		/// Dispatcher and rescans after one second.
		/// </summary>
		private void OnBluetoothAdapterOn()
		{
			if (IsReady)
			{
				MonoSingleton<Dispatcher>.Instance.Dispatch(delegate
				{
					this.BluetoothEnabled.SafeInvoke();
					StartCoroutine(DelayedScanForDevices(0));
				});
			}
		}

		private void OnBluetoothAdapterOff()
		{
			if (mStateMachine.State != (int)EState.BluetoothDisabled)
			{
				mStateMachine.ChangeState(EState.BluetoothDisabled);
			}
		}

		/// <summary>
		/// A scan that ends on its own returns to Idle, unless a connection is pending or the state
		/// has already moved on.
		/// </summary>
		private void OnScanEnded(int aAddressCount)
		{
			if (!mConnectingToDevice && mStateMachine.State == (int)EState.Scanning)
			{
				mStateMachine.ChangeState(EState.Idle);
			}
		}

		/// <summary>
		/// A repeat report for the device already held is ignored. Otherwise it records the address
		/// that Scanning and Connecting poll, and clears the pending address.
		/// </summary>
		private void OnDeviceConnected(string aAddress)
		{
			if (!IsConnectedToDevice || mConnectedDevice.Address != aAddress)
			{
				BLE.StopScan();
				mConnectedDeviceAddress = aAddress;
				mConnectingDeviceAddress = null;
			}
		}

		private void OnDeviceDiscoveryEnded(string aAddress)
		{
			mDeviceDiscoveryComplete = true;
		}

		/// <summary>
		/// Acts only while a device is held. It goes straight to Disconnected, skipping the
		/// Disconnecting wait.
		/// </summary>
		private void OnDeviceDisconnected(string aAddress)
		{
			if (IsConnectedToDevice)
			{
				mDisconnectedDeviceAddress = aAddress;
				mConnectedDevice.IsConnected = false;
				MonoSingleton<EventManager>.Instance.DispatchAsync(EGlobalEvent.OnDeviceDisconnected, mConnectedDevice);
				ReleaseConnectedDevice();
				if (mStateMachine.State != (int)EState.BluetoothDisabled)
				{
					mStateMachine.ChangeState(EState.Disconnected);
				}
			}
		}

		private void OnEncryptDecryptFailed(string aAddress, BLEBase.MpidStatus aStatus, BLEBase.MpidCryptoFailureMode aFailureMode)
		{
			DisconnectInternal(aAddress);
		}

		/// <summary>
		/// The RSSI handler is detached before the device is disposed. Clearing both addresses
		/// stops Scanning or Connecting from moving to Connected on a stale address.
		/// </summary>
		private void ReleaseConnectedDevice()
		{
			if (mConnectedDevice != null)
			{
				mConnectedDevice.RssiChanged -= OnConnectedRssiChanged;
				mConnectedDevice.Dispose();
				mConnectedDevice = null;
			}
			// A version request still waiting for this device's reply ends with it.
			if (FirmwareVersionValidator != null)
			{
				FirmwareVersionValidator.Dispose();
			}
			mConnectedDeviceAddress = null;
			mConnectingDeviceAddress = null;
		}

		/// <summary>
		/// Walks the bridge's device indexes and keeps entries with supported services or the DFU
		/// bootloader name. A known device is moved to the end of the list while its last result is
		/// within tolerance; otherwise it leaves the list but stays in the map. For example, with a
		/// 3-second tolerance, a result 2 seconds old is kept and one 4 seconds old is dropped. Any
		/// exception ends the refresh silently.
		/// </summary>
		private void RefreshCurrentDevices()
		{
			if (!IsReady)
			{
				return;
			}
			try
			{
				int deviceCount = BLE.GetDeviceCount();
				for (int i = 0; i < deviceCount; i++)
				{
					if (!FirmwareVersions.IsSupportedDeviceService(BLE.GetDeviceServices(i)) && BLE.GetDeviceName(i) != DeviceInfo.DFU_BOOTLOADER_DEVICE_NAME)
					{
						continue;
					}
					string address = BLE.GetDeviceAddress(i);
					DeviceInfo deviceInfo = GetDevice(address);
					if (deviceInfo == null)
					{
						deviceInfo = new DeviceInfo(address);
						lock (mDevicesLock)
						{
							mDevices.Add(deviceInfo);
							mDeviceMap.Add(address, deviceInfo);
						}
						mIsDevicesDirty = true;
					}
					else
					{
						mDevices.Remove(deviceInfo);
						// Stale entries skip the property copy below, so they keep their old
						// values until a fresh result brings them back.
						if (!(DateTime.Now - BLE.GetDeviceLastScanResultTime(i) <= mScanPingLatencyTolerance))
						{
							mIsDevicesDirty = true;
							continue;
						}
						mDevices.Add(deviceInfo);
					}
					deviceInfo.Name = BLE.GetDeviceName(i);
					deviceInfo.IsConnected = BLE.GetDeviceIsConnected(i);
					deviceInfo.Services = BLE.GetDeviceServices(i);
					deviceInfo.Characteristics = BLE.GetDeviceCharacteristics(i);
					deviceInfo.ManufacturerData = BLE.GetDeviceManufacturerData(i).ToArray();
					deviceInfo.Rssi = BLE.GetDeviceRSSI(i);
					deviceInfo.LastScanResultTime = BLE.GetDeviceLastScanResultTime(i);
				}
				mDevices.Sort(DeviceInfo.DefaultRssiComparer);
				if (AllowNewConnection)
				{
					// Only devices not already connected are offered, in the order just sorted.
					TryAutoConnect(mDevices.Where((DeviceInfo aDeviceInfo) => !aDeviceInfo.IsConnected));
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// ConnectToFirst takes the first offered device, ConnectToAddress takes an exact address
		/// match, and any other mode connects to none. It stops after a single ConnectTo.
		/// </summary>
		private bool TryAutoConnect(IList<DeviceInfo> aDevices)
		{
			for (int i = 0; i < aDevices.Count; i++)
			{
				DeviceInfo deviceInfo = aDevices[i];
				string address = deviceInfo.Address;
				bool shouldConnect = false;
				switch (m_AutoConnectMode)
				{
				case EAutoConnectionMode.ConnectToFirst:
					shouldConnect = true;
					break;
				case EAutoConnectionMode.ConnectToAddress:
					if (AutoConnectAddress == address)
					{
						shouldConnect = true;
					}
					break;
				}
				if (shouldConnect)
				{
					ConnectTo(address);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Null or empty payloads are dropped, and exceptions thrown by listeners are swallowed.
		/// </summary>
		private void OnDeviceNotification(byte[] aData)
		{
			if (aData != null && aData.Length != 0 && this.NotificationReceived != null)
			{
				try
				{
					this.NotificationReceived(aData);
				}
				catch (Exception)
				{
				}
			}
		}

		private void OnConnectedRssiChanged(int aRssi)
		{
			MonoSingleton<EventManager>.Instance.DispatchAsync(EGlobalEvent.OnDeviceSignalStrengthChanged, aRssi);
		}

		/// <summary>
		/// Other characteristic reads are ignored, and the handler stays hooked until the factory
		/// key arrives.
		/// </summary>
		private void OnReadFactoryKey(string aAddress, string aCharacteristic, byte[] aData)
		{
			if (aCharacteristic == FirmwareInformation.FactoryKey_UUID)
			{
				mBLE.ReadCharacteristicEnded -= OnReadFactoryKey;
				mBLE.AuthenticationEnded += OnAuthenticationEnded;
				mBLE.Authenticate(aAddress, aData, FirmwareInformation.PublicKey);
			}
		}

		/// <summary>
		/// A failed status disconnects that address. On success the returned key material is
		/// written to the session characteristic, and the outcome arrives in OnSessionRegistered.
		/// </summary>
		private void OnAuthenticationEnded(string aAddress, BLEBase.MpidStatus aStatus, byte[] aPublicKeyAndSalt)
		{
			if (aStatus != BLEBase.MpidStatus.Success)
			{
				DisconnectInternal(aAddress);
				return;
			}
			mBLE.SessionRegistered += OnSessionRegistered;
			mBLE.WriteCharacteristic(aAddress, FirmwareInformation.SessionKey_UUID, aPublicKeyAndSalt);
		}

		private void OnSessionRegistered(string aAddress, BLEBase.MpidStatus aStatus)
		{
			if (aStatus != BLEBase.MpidStatus.Success)
			{
				DisconnectInternal(aAddress);
			}
			else
			{
				mStateMachine.ChangeState(EState.VersionCheck);
			}
		}

		#endregion

		#region Command Queue API

		/// <summary>
		/// The command runs on a later Update, once it is runnable and IsReady is true.
		/// </summary>
		private void EnqueueCommand(DeviceManagerCommand aCommand)
		{
			lock (mPendingCommands)
			{
				mPendingCommands.Add(aCommand);
			}
		}

		/// <summary>
		/// Returns the first command of type T in queue order, or null if there is none.
		/// </summary>
		private T GetPendingCommand<T>() where T : DeviceManagerCommand
		{
			lock (mPendingCommands)
			{
				foreach (DeviceManagerCommand command in mPendingCommands)
				{
					if (command is T result)
					{
						return result;
					}
				}
			}
			return null;
		}

		private void SetPendingCommandCanExecute<T>() where T : DeviceManagerCommand
		{
			T pendingCommand = GetPendingCommand<T>();
			if (pendingCommand != null)
			{
				pendingCommand.NotifyCanExecute();
			}
		}

		/// <summary>
		/// Removes only the first command of type T, and returns it, or null if none was queued.
		/// </summary>
		private T AbortPendingCommand<T>() where T : DeviceManagerCommand
		{
			T pendingCommand = GetPendingCommand<T>();
			if (pendingCommand != null)
			{
				lock (mPendingCommands)
				{
					mPendingCommands.Remove(pendingCommand);
				}
			}
			return pendingCommand;
		}
		#endregion
	}
}
