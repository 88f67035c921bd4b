/*
 * Holds the state of one scanned Bluetooth device: address, name, advertised services, RSSI and,
 * once InitializeRobot has run, a Robot object. Update is meant to be called repeatedly. While the
 * robot is not configured, Update calls Configure until notifications report enabled. After that
 * it asks for the remote RSSI at most once every RSSI_CHECK_INTERVAL seconds. Handlers on
 * RssiChanged are passed on to the robot's own event, and Dispose takes them off again and drops
 * the robot.
 */
using GarraRel.Utility.Extensions;
using JalmeVia.Bluetooth;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GarraRel.Bluetooth.Device
{
    public class DeviceInfo
    {
        public const string DUMMY_ADDRESS = "dummy.address";
        public const string DFU_BOOTLOADER_DEVICE_NAME = "DfuTarg";
        #region Private Properties

        /// <summary>
        /// In Time.time seconds, compared against mInternalTime, which Update refreshes.
        /// </summary>
        private const float RSSI_CHECK_INTERVAL = 2f;
        private const float VERSION_CHECK_INTERVAL = 1f;

        private float mLastVersionCheckTime = 0;
        private float mLastRssiCheckTime;
        private float mInternalTime;
        private int mRssi;

        #endregion

        public static readonly RssiComparer DefaultRssiComparer = new RssiComparer();
        public class RssiComparer : IComparer<DeviceInfo>
        {
            internal RssiComparer() { }
            public int Compare(DeviceInfo aDeviceA, DeviceInfo aDeviceB)
            {
                // The arguments are swapped so that sorting puts the strongest signal first, e.g.
                // -40 sorts before -70.
                return aDeviceB.Rssi.CompareTo(aDeviceA.Rssi);
            }
        }

        public static readonly NameComparer DefaultNameComparer = new NameComparer();
        public class NameComparer : IComparer<DeviceInfo>
        {
            internal NameComparer() { }
            public int Compare(DeviceInfo aDeviceA, DeviceInfo aDeviceB)
            {
                // Also swapped, so names sort in reverse order, with "B" before "A".
                return aDeviceB.Name.CompareTo(aDeviceA.Name);
            }
        }

        #region Public Constructor

        public DeviceInfo(string aAddress)
        {
            Services = new HashSet<string>();
            Characteristics = new List<string>();
            Address = aAddress;

            Initialize();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// MAC ADDRESS.
        /// </summary>
        public string Address { get; internal set; }

        public HashSet<string> Services { get; internal set; }

        public List<string> Characteristics { get; internal set; }

        public bool IsConnected { get; internal set; }

        public bool IsConfiguredSuccessfully { get; internal set; }

        public string Name { get; internal set; }

        public byte[] ManufacturerData { get; set; }

        public string Version { get; internal set; }

        public DateTime LastScanResultTime { get; set; }

        public int Rssi {
            get { return mRssi; }
            set
            {
                // Handlers fire only on a real change, so setting the same reading again raises
                // nothing.
                if(mRssi != value)
                {
                    mRssi = value;
                    RssiChanged.SafeInvoke(value);
                }
            }
        }

        /// <summary>
        /// With no robot, this falls back to the RSSI stored from scanning.
        /// </summary>
        public int RemoteRssi => Robot != null ? Robot.RemoteRssi : mRssi;

        public float Battery { get; internal set; }

        public Robot Robot { get; internal set; }

        #endregion
        #region Events
        public event Action<int> RssiChanged;
        #endregion

        /// <summary>
        /// Example: with the last check at 10.0, this returns false until mInternalTime reaches
        /// 12.0, then returns true and stores 12.0. Because mLastRssiCheckTime starts at 0, the
        /// first call returns true once Time.time is 2 or more.
        /// </summary>
        bool ShouldCheckRssi()
        {
            // Check Rssi only every 2 seconds
            if (mInternalTime - mLastRssiCheckTime >= RSSI_CHECK_INTERVAL)
            {
                mLastRssiCheckTime = mInternalTime;
                return true;
            }
            return false;
        }

        #region Public Methods
        public override string ToString()
        {
            return string.Format("Name:{0}, Address:{1}, Connected:{2}, Rssi:{3}", Name, Address, IsConnected, Rssi);
        }

        public bool IsValid()
        {
            // A name that is null, empty or exactly "Unnamed" makes the device invalid.
            return !string.IsNullOrEmpty(Name) && Name != "Unnamed";
        }

        public void Initialize()
        {
            IsConfiguredSuccessfully = false;
            mInternalTime = Time.time;
        }

        public void InitializeRobot(string aAddress, BLE aBLE)
        {
            Robot = new Robot(aAddress, aBLE);
            // Only the handlers subscribed at this moment are copied onto the robot, because a
            // delegate value is a snapshot. Handlers added to RssiChanged later are not forwarded.
            if (RssiChanged != null)
                Robot.RssiChanged += RssiChanged;

            IsConfiguredSuccessfully = false;
            mInternalTime = Time.time;
        }

        public void Update()
        {
            if (Robot == null)
                return;

            mInternalTime = Time.time;

            if (!IsConfiguredSuccessfully)
            {
                // Configure is retried on each call while no toggle is in progress and
                // notifications are off. Once notifications report enabled, the device counts as
                // configured.
                if (!Robot.TogglingNotifications && !Robot.NotificationsEnabled)
                    Robot.Configure();
                else if (Robot.NotificationsEnabled == true)
                    IsConfiguredSuccessfully = true;
            }
            else if(ShouldCheckRssi())
            {
                // Remote RSSI is polled only after configuration has succeeded, and at most once
                // per interval.
                Robot.ReadRemoteRssi();
            }
        }

        public void Dispose()
        {
            if (Robot != null)
            {
                if(RssiChanged != null)
                    Robot.RssiChanged -= RssiChanged;

                Robot.Dispose();
                // With Robot null, Update returns at once and RemoteRssi falls back to the local
                // value.
                Robot = null;
            }

            IsConnected = false;
            IsConfiguredSuccessfully = false;
        }

        public void RequestVersion()
        {
            mInternalTime = Time.time;
        }

        public void StopAutoNotifications()
        {
            if (Robot != null)
                Robot.EnableNotifications(false);
        }
        #endregion
    }
}
