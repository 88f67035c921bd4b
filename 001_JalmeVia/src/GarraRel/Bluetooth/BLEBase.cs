/*
 * Declares the command codes sent to the platform Bluetooth bridge, and the abstract client that
 * encodes queued commands and decodes the platform's replies. Callers enqueue commands under
 * mThreadLock. Update, driven each frame, drains the queue, encodes each command into mBuffer and
 * hands it to the platform, then decodes every pending event byte by byte. Scan, connection and
 * discovery events update a private table of device records, which the indexed getters expose. The
 * other events are forwarded to the public C# events. Subclasses supply the platform calls that
 * move the bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace GarraRel.Bluetooth
{
    /// <summary>
    /// What the platform bridge is asked to do. The value is the first byte of the command.
    /// </summary>
    public enum BLE_Commands : byte
    {
        /// <summary>
        /// Send handles CONNECT_BRIDGE itself and never encodes it into mBuffer.
        /// </summary>
        CONNECT_BRIDGE = 0,
        START_SCAN = 1,
        STOP_SCAN = 2,
        CONNECT = 3,
        DISCONNECT = 4,
        READ_CHARACTERISTIC = 5,
        WRITE_CHARACTERISTIC = 6,
        SET_NOTIFICATIONS = 7,
        READ_RSSI = 8,
        AUTHENTICATE = 9,
        START_OTA = 10,
    }

    /// <summary>
    /// A command waiting for the bridge, with its arguments: strings, bytes, booleans and byte
    /// arrays.
    /// </summary>
    public class BluetoothCommand
    {
        public readonly BLE_Commands Command;
        public readonly object[] Arguments;

        /// <summary>
        /// The params array is stored as given, and Send later encodes each element according to
        /// its runtime type.
        /// </summary>
        public BluetoothCommand(BLE_Commands aCommand, params object[] aArguments)
        {
            Command = aCommand;
            Arguments = aArguments;
        }
    }

    /// <summary>
    /// The platform-neutral side of the Bluetooth bridge. Commands are queued, then written to
    /// mBuffer one at a time (the command byte, then each argument: a string as its UTF-8 length
    /// byte and bytes, a byte or boolean as one byte, a byte array as a big-endian 16-bit length and
    /// its bytes) and handed to the platform. The platform answers with events in the same layout,
    /// read back byte by byte. Update, called every frame, does both; events are raised there.
    /// </summary>
    public abstract class BLEBase
    {
        #region Types

        /// <summary>
        /// The status byte carried by the authentication, session and crypto-failure events, cast
        /// straight from the byte that was read.
        /// </summary>
        public enum MpidStatus
        {
            Success = 0,
            Failure = 1,
        }

        /// <summary>
        /// Which direction failed, read as the last byte of a CRYPTO_FAILED event.
        /// </summary>
        public enum MpidCryptoFailureMode
        {
            Encrypt = 0,
            Decrypt = 1,
        }

        /// <summary>
        /// What the platform reports. The value is the first byte of the event.
        /// </summary>
        protected enum BLE_Events : byte
        {
            ADAPTER_ON = 1,
            ADAPTER_OFF = 2,
            SCAN_RESULT = 3,
            SCAN_SERVICE = 4,
            SCAN_ENDED = 5,
            CONNECTED = 6,
            DISCONNECTED = 7,
            CHARACTERISTIC_FOUND = 8,
            DISCOVERY_ENDED = 9,
            READ_ENDED = 10,
            CHARACTERISTIC_CHANGED = 11,
            NOTIFICATIONS_SET = 12,
            RSSI_READ = 13,
            AUTHENTICATION_ENDED = 14,
            SESSION_REGISTERED = 15,
            CRYPTO_FAILED = 16,
            OTA_PROGRESS = 17,
            OTA_COMPLETED = 18,
            OTA_ABORTED = 19,
            OTA_FAILED = 20,
        }

        /// <summary>
        /// One record per address named in a scan, connection or discovery event. FindOrAdd creates
        /// it on first mention, and it stays until ClearDevices drops it while it is disconnected.
        /// </summary>
        private class DeviceRecord
        {
            public string Address;
            public string Name;
            public int Rssi;
            public bool IsConnected;
            public DateTime LastScanResultTime;
            /// <summary>
            /// Services ignores duplicates because it is a set. Characteristics keeps first-seen
            /// order, and ReadEvent checks it for duplicates itself.
            /// </summary>
            public readonly HashSet<string> Services = new HashSet<string>();
            public readonly List<string> Characteristics = new List<string>();
            /// <summary>
            /// Each scan result replaces this list rather than appending to it.
            /// </summary>
            public List<byte> ManufacturerData = new List<byte>();
        }

        #endregion

        #region Fields

        /// <summary>
        /// Guards the command queue and the device table against concurrent access.
        /// </summary>
        protected readonly object mThreadLock = new object();
        protected bool mBridgeConnected;
        protected readonly List<BluetoothCommand> mCommands = new List<BluetoothCommand>();
        /// <summary>
        /// Holds one outgoing command at a time. When Platform_SendCommand is called, mPacketIndex
        /// holds the encoded length.
        /// </summary>
        protected byte[] mBuffer = new byte[512];
        protected int mPacketIndex;

        private readonly List<DeviceRecord> mDevices = new List<DeviceRecord>();

        #endregion

        #region Events

        public event Action BridgeReady;
        public event Action AdapterOn;
        public event Action AdapterOff;
        public event Action<int> ScanEnded;
        public event Action<string> Connected;
        public event Action<string> Disconnected;
        public event Action<string> DiscoveryEnded;
        public event Action<string, string, byte[]> ReadCharacteristicEnded;
        public event Action<string, string, byte[]> CharacteristicChanged;
        public event Action<string, string, bool> NotificationsSet;
        public event Action<string, int> RssiRead;
        public event Action<string, MpidStatus, byte[]> AuthenticationEnded;
        public event Action<string, MpidStatus> SessionRegistered;
        public event Action<string, MpidStatus, MpidCryptoFailureMode> EncryptDecryptFailed;
        public event Action<float> OtaProgress;
        public event Action OtaCompleted;
        public event Action OtaAborted;
        public event Action OtaFailed;

        #endregion

        #region Platform

        /// <summary>
        /// The base only initializes the platform bridge; overrides can do more.
        /// </summary>
        public virtual void Init(bool aUseMcpp)
        {
            Platform_InitBridge();
        }

        public abstract bool IsBluetoothEnabled();
        public abstract void EnableBluetooth(bool aEnable);
        public abstract void UploadOTAPackageBytes(string aAddress, byte[] aPayload, string aSigningKey, byte[] aSignature);

        protected abstract void Platform_InitBridge();
        protected abstract void Platform_ConnectBridge();
        protected abstract void Platform_CloseBridge();
        protected abstract void Platform_SendCommand();
        /// <summary>
        /// Returns the next byte of the pending event stream. The readers call it once per byte, in
        /// wire order.
        /// </summary>
        protected abstract byte Platform_CollectByte();
        protected abstract bool Platform_DataAvailable();
        /// <summary>
        /// While this returns true, Update neither sends nor reads, so queued commands wait for a
        /// later frame.
        /// </summary>
        protected abstract bool Platform_Pause();

        #endregion

        #region Commands

        /// <summary>
        /// A null filter becomes an empty string, which encodes as a single zero length byte. The
        /// timeout is encoded as one byte by Send's default branch.
        /// </summary>
        public void StartScan(byte aTimeout, string aServiceFilter) { Enqueue(BLE_Commands.START_SCAN, aTimeout, aServiceFilter ?? string.Empty); }
        public void StopScan() { Enqueue(BLE_Commands.STOP_SCAN); }
        public void Connect(string aAddress, bool aAutoConnect) { Enqueue(BLE_Commands.CONNECT, aAddress, aAutoConnect); }
        public void Disconnect(string aAddress) { Enqueue(BLE_Commands.DISCONNECT, aAddress); }
        public void ReadCharacteristic(string aAddress, string aUuid) { Enqueue(BLE_Commands.READ_CHARACTERISTIC, aAddress, aUuid); }
        /// <summary>
        /// aData gets a 16-bit big-endian length: for example, 300 bytes are preceded by 0x01 0x2C.
        /// </summary>
        public void WriteCharacteristic(string aAddress, string aUuid, byte[] aData) { Enqueue(BLE_Commands.WRITE_CHARACTERISTIC, aAddress, aUuid, aData); }
        public void SetNotifications(string aAddress, string aUuid, bool aEnable) { Enqueue(BLE_Commands.SET_NOTIFICATIONS, aAddress, aUuid, aEnable); }
        public void ReadRemoteRssi(string aAddress) { Enqueue(BLE_Commands.READ_RSSI, aAddress); }
        public void Authenticate(string aAddress, byte[] aFactoryKey, byte[] aPublicKey) { Enqueue(BLE_Commands.AUTHENTICATE, aAddress, aFactoryKey, aPublicKey); }
        public void StartOtaUpdate(string aAddress, string aPackagePath) { Enqueue(BLE_Commands.START_OTA, aAddress, aPackagePath); }

        /// <summary>
        /// Only the list is touched under the lock; the platform is reached later, from Update.
        /// </summary>
        private void Enqueue(BLE_Commands aCommand, params object[] aArguments)
        {
            lock (mThreadLock)
                mCommands.Add(new BluetoothCommand(aCommand, aArguments));
        }

        /// <summary>
        /// Sends what is queued, then reads what the platform answered and raises its events.
        /// </summary>
        public void Update()
        {
            // While paused, the queue stays intact and no events are read.
            if (Platform_Pause())
                return;
            BluetoothCommand[] lCommands;
            // The queue is copied and cleared under the lock so that sending happens outside it;
            // commands queued meanwhile wait for the next frame.
            lock (mThreadLock)
            {
                lCommands = mCommands.ToArray();
                mCommands.Clear();
            }
            foreach (BluetoothCommand lCommand in lCommands)
                Send(lCommand);
            // Decoding goes on until the platform reports no more bytes. Each ReadEvent must
            // consume exactly one event's bytes, or the next event's code would be read from the
            // wrong position.
            while (Platform_DataAvailable())
                ReadEvent();
        }

        /// <summary>
        /// Queued commands remain in mCommands after closing.
        /// </summary>
        public void Close()
        {
            Platform_CloseBridge();
            mBridgeConnected = false;
        }

        private void Send(BluetoothCommand aCommand)
        {
            // Connecting the bridge raises BridgeReady and writes no packet.
            if (aCommand.Command == BLE_Commands.CONNECT_BRIDGE)
            {
                Platform_ConnectBridge();
                mBridgeConnected = true;
                BridgeReady?.Invoke();
                return;
            }
            // Every packet starts at index 0, so mPacketIndex ends up as its length.
            mPacketIndex = 0;
            mBuffer[mPacketIndex++] = (byte)aCommand.Command;
            foreach (object lArgument in aCommand.Arguments)
            {
                switch (lArgument)
                {
                    // A string is written as one length byte, then its UTF-8 bytes: for example,
                    // "AB" becomes 0x02 0x41 0x42.
                    case string lText:
                        byte[] lBytes = Encoding.UTF8.GetBytes(lText);
                        mBuffer[mPacketIndex++] = (byte)lBytes.Length;
                        Array.Copy(lBytes, 0, mBuffer, mPacketIndex, lBytes.Length);
                        mPacketIndex += lBytes.Length;
                        break;
                    // A byte array is written as the high byte of its length, then the low byte,
                    // then the data.
                    case byte[] lData:
                        mBuffer[mPacketIndex++] = (byte)(lData.Length >> 8);
                        mBuffer[mPacketIndex++] = (byte)lData.Length;
                        Array.Copy(lData, 0, mBuffer, mPacketIndex, lData.Length);
                        mPacketIndex += lData.Length;
                        break;
                    // A boolean becomes one byte: 1 for true, 0 for false.
                    case bool lFlag:
                        mBuffer[mPacketIndex++] = (byte)(lFlag ? 1 : 0);
                        break;
                    // Anything else, such as the scan timeout byte, goes through Convert.ToByte,
                    // which throws if the value does not fit in a byte.
                    default:
                        mBuffer[mPacketIndex++] = Convert.ToByte(lArgument);
                        break;
                }
            }
            // mBuffer and mPacketIndex now describe the whole packet for the platform call.
            Platform_SendCommand();
        }

        #endregion

        #region Events Reading

        /// <summary>
        /// Reverses the string encoding: one length byte, so 0 to 255 bytes, then the UTF-8 bytes.
        /// </summary>
        private string ReadString()
        {
            var lBytes = new byte[Platform_CollectByte()];
            for (int i = 0; i < lBytes.Length; ++i)
                lBytes[i] = Platform_CollectByte();
            return Encoding.UTF8.GetString(lBytes);
        }

        private byte[] ReadBytes()
        {
            // The two length bytes are read high byte first, because C# evaluates operands left to
            // right: for example, 0x01 0x2C gives 300.
            var lBytes = new byte[(Platform_CollectByte() << 8) | Platform_CollectByte()];
            for (int i = 0; i < lBytes.Length; ++i)
                lBytes[i] = Platform_CollectByte();
            return lBytes;
        }

        private void ReadEvent()
        {
            // The first byte decides how the rest of the event is laid out.
            var lEvent = (BLE_Events)Platform_CollectByte();
            string lAddress;
            switch (lEvent)
            {
                case BLE_Events.ADAPTER_ON:
                    AdapterOn?.Invoke();
                    break;
                case BLE_Events.ADAPTER_OFF:
                    AdapterOff?.Invoke();
                    break;
                // The layout is address, name, a signed RSSI byte, then length-prefixed
                // manufacturer data. Only the table is updated; no event is raised.
                case BLE_Events.SCAN_RESULT:
                    DeviceRecord lDevice = FindOrAdd(ReadString());
                    lDevice.Name = ReadString();
                    // The sbyte cast reads RSSI as signed: 0xC4 becomes -60.
                    lDevice.Rssi = (sbyte)Platform_CollectByte();
                    lDevice.ManufacturerData = new List<byte>(ReadBytes());
                    lDevice.LastScanResultTime = DateTime.Now;
                    break;
                case BLE_Events.SCAN_SERVICE:
                    lDevice = FindOrAdd(ReadString());
                    lDevice.Services.Add(ReadString());
                    break;
                case BLE_Events.SCAN_ENDED:
                    // The count includes devices from earlier scans that ClearDevices has not
                    // removed.
                    ScanEnded?.Invoke(GetDeviceCount());
                    break;
                case BLE_Events.CONNECTED:
                    lAddress = ReadString();
                    // The connection state is stored before listeners run, so they see the updated
                    // table.
                    FindOrAdd(lAddress).IsConnected = true;
                    Connected?.Invoke(lAddress);
                    break;
                case BLE_Events.DISCONNECTED:
                    lAddress = ReadString();
                    FindOrAdd(lAddress).IsConnected = false;
                    Disconnected?.Invoke(lAddress);
                    break;
                case BLE_Events.CHARACTERISTIC_FOUND:
                    lDevice = FindOrAdd(ReadString());
                    string lUuid = ReadString();
                    // Repeated discovery keeps a single entry per UUID.
                    if (!lDevice.Characteristics.Contains(lUuid))
                        lDevice.Characteristics.Add(lUuid);
                    break;
                case BLE_Events.DISCOVERY_ENDED:
                    DiscoveryEnded?.Invoke(ReadString());
                    break;
                case BLE_Events.READ_ENDED:
                    // Arguments are evaluated left to right, matching the wire order: address,
                    // UUID, data.
                    ReadCharacteristicEnded?.Invoke(ReadString(), ReadString(), ReadBytes());
                    break;
                case BLE_Events.CHARACTERISTIC_CHANGED:
                    CharacteristicChanged?.Invoke(ReadString(), ReadString(), ReadBytes());
                    break;
                case BLE_Events.NOTIFICATIONS_SET:
                    // Any nonzero byte means notifications are on.
                    NotificationsSet?.Invoke(ReadString(), ReadString(), Platform_CollectByte() != 0);
                    break;
                case BLE_Events.RSSI_READ:
                    RssiRead?.Invoke(ReadString(), (sbyte)Platform_CollectByte());
                    break;
                case BLE_Events.AUTHENTICATION_ENDED:
                    AuthenticationEnded?.Invoke(ReadString(), (MpidStatus)Platform_CollectByte(), ReadBytes());
                    break;
                case BLE_Events.SESSION_REGISTERED:
                    SessionRegistered?.Invoke(ReadString(), (MpidStatus)Platform_CollectByte());
                    break;
                case BLE_Events.CRYPTO_FAILED:
                    EncryptDecryptFailed?.Invoke(ReadString(), (MpidStatus)Platform_CollectByte(), (MpidCryptoFailureMode)Platform_CollectByte());
                    break;
                case BLE_Events.OTA_PROGRESS:
                    // Progress arrives as a percent byte: for example, 45 becomes 0.45.
                    OtaProgress?.Invoke(Platform_CollectByte() / 100f);
                    break;
                case BLE_Events.OTA_COMPLETED:
                    OtaCompleted?.Invoke();
                    break;
                case BLE_Events.OTA_ABORTED:
                    OtaAborted?.Invoke();
                    break;
                case BLE_Events.OTA_FAILED:
                    OtaFailed?.Invoke();
                    break;
            }
        }

        #endregion

        #region Device Table

        /// <summary>
        /// Searches linearly by exact address. The lock makes lookup and insert a single step for
        /// concurrent callers.
        /// </summary>
        private DeviceRecord FindOrAdd(string aAddress)
        {
            lock (mThreadLock)
            {
                DeviceRecord lDevice = mDevices.Find(d => d.Address == aAddress);
                if (lDevice == null)
                {
                    lDevice = new DeviceRecord { Address = aAddress };
                    mDevices.Add(lDevice);
                }
                return lDevice;
            }
        }

        /// <summary>
        /// Forgets the devices seen, but those still connected.
        /// </summary>
        public void ClearDevices()
        {
            lock (mThreadLock)
                mDevices.RemoveAll(d => !d.IsConnected);
        }

        /// <summary>
        /// The getters below take indexes from 0 to GetDeviceCount() - 1.
        /// </summary>
        public int GetDeviceCount() { lock (mThreadLock) return mDevices.Count; }
        public string GetDeviceAddress(int aIndex) { return mDevices[aIndex].Address; }
        public string GetDeviceName(int aIndex) { return mDevices[aIndex].Name; }
        public int GetDeviceRSSI(int aIndex) { return mDevices[aIndex].Rssi; }
        public bool GetDeviceIsConnected(int aIndex) { return mDevices[aIndex].IsConnected; }
        public DateTime GetDeviceLastScanResultTime(int aIndex) { return mDevices[aIndex].LastScanResultTime; }
        /// <summary>
        /// The collections are returned as copies, so callers cannot change the table's own sets
        /// and lists.
        /// </summary>
        public HashSet<string> GetDeviceServices(int aIndex) { return new HashSet<string>(mDevices[aIndex].Services); }
        public List<string> GetDeviceCharacteristics(int aIndex) { return new List<string>(mDevices[aIndex].Characteristics); }
        public List<byte> GetDeviceManufacturerData(int aIndex) { return new List<byte>(mDevices[aIndex].ManufacturerData); }

        #endregion
    }
}
