// Stand-in for the Java side of the Bluetooth plug-in (com.garrarel.BluetoothBridge.NativeBridge): a
// simulated adapter with a few simulated cars. It reads the commands the C# bridge writes to its command
// buffer and answers through its response buffer and the DirectCallback proxy. Not Java, no radio.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;

namespace Outside.Java
{
    /// <summary>
    /// A car as the adapter sees it, and what it answers to the packets it gets.
    /// </summary>
    public class SimulatedCar
    {
        public const string MAIN_SERVICE = "6e400001-b5a3-f393-e0a9-e50e24dcca9e";
        public const string MAIN_WRITE = "6e400002-b5a3-f393-e0a9-e50e24dcca9e";
        public const string MAIN_NOTIFY = "6e400003-b5a3-f393-e0a9-e50e24dcca9e";
        public const string FACTORY_KEY = "6e400004-b5a3-f393-e0a9-e50e24dcca9e";
        public const string SESSION_KEY = "6e400005-b5a3-f393-e0a9-e50e24dcca9e";

        public string Address;
        public string Name;
        public int Rssi = -50;
        public bool InRange = true;
        public bool Connected;
        public bool NotificationsOn;

        /// <summary>
        /// The app registered its MCPP session with the car.
        /// </summary>
        public bool Authenticated;
        public string FirmwareVersion = "1.0.0";

        /// <summary>
        /// The car authenticates through MCPP, which it advertises in its manufacturer data.
        /// </summary>
        public bool Mcpp = true;

        public byte[] ManufacturerData
        {
            get { return new byte[] { (byte)'G', (byte)'R', (byte)(Mcpp ? 1 : 0) }; }
        }

        /// <summary>
        /// From 0 to 100.
        /// </summary>
        public int Battery = 80;

        /// <summary>
        /// Every packet written to the car, oldest first.
        /// </summary>
        public readonly List<byte[]> Received = new List<byte[]>();

        /// <summary>
        /// The car's part in a game, over its radio: the room it hosts or joins, whether another
        /// car nearby hosts a game (and its configuration flags), the slots in the room (bits
        /// Blue1 = 1 to Orange3 = 32; the host is Blue1), the goals' warnings, and the game's
        /// state, goals and time as the host's packets set them.
        /// </summary>
        public bool OtherHost;
        public byte OtherHostFlags;
        public byte OwnSlot;
        public byte RoomSlots;
        public byte GoalWarnings;
        public byte ConfigFlags;
        public byte Speed = (byte)'1';
        public byte State;
        public int GoalsA, GoalsB, TimeLeft;
        public readonly byte[] Icons = new byte[6];

        /// <summary>
        /// The slot bits, Blue1 to Orange3, in the order of Icons.
        /// </summary>
        public static readonly byte[] SLOTS = { 1, 2, 4, 8, 16, 32 };

        /// <summary>
        /// The slot the next player to join takes: orange and blue in turn after the host's.
        /// </summary>
        public byte NextFreeSlot()
        {
            return new byte[] { 8, 2, 16, 4, 32 }.FirstOrDefault(s => (RoomSlots & s) == 0);
        }

        /// <summary>
        /// The notifications a packet makes the car send.
        /// </summary>
        public virtual IEnumerable<byte[]> Handle(byte[] aPacket)
        {
            Received.Add(aPacket);
            if (aPacket.Length == 1 && aPacket[0] == 'T')
                yield return Encoding.ASCII.GetBytes("T" + FirmwareVersion);
            else if (aPacket.Length == 5 && aPacket[0] == 'T')
            {
                TimeLeft = aPacket[1] * 60 + aPacket[2];
                yield return GameInfo();
            }
            else if (aPacket.Length == 8 && aPacket[0] == 'X')
                foreach (byte[] lAnswer in SelectHosting(aPacket[1] == '0'))
                    yield return lAnswer;
            else if (aPacket[0] == 'E' && aPacket[1] == '0')
                OwnSlot = RoomSlots = State = 0;
            else if (aPacket[0] == 'G')
            {
                ConfigFlags = aPacket[1];
                Speed = aPacket[3];
            }
            else if (aPacket[0] == 'C' && OwnSlot != 0)
                Icons[Array.IndexOf(SLOTS, OwnSlot)] = aPacket[1];
            else if (aPacket[0] == 'D')
                Act(aPacket[1]);
        }

        /// <summary>
        /// Hosting is refused when another car hosts; joining when none does or its room has six.
        /// A joiner takes the next free slot, orange and blue in turn, or keeps the one it has when
        /// back in the same room, and is sent the game's configuration and the players' icons.
        /// </summary>
        private IEnumerable<byte[]> SelectHosting(bool aMaster)
        {
            bool lInRoom = (RoomSlots & OwnSlot) != 0;
            if (aMaster ? OtherHost : !OtherHost || ((RoomSlots | 1) == 63 && !lInRoom))
            {
                yield return LobbyEvent(aMaster ? 2 : OtherHost ? 1 : 4);
                if (OtherHost)
                    yield return new byte[] { (byte)'G', OtherHostFlags, (byte)'0', Speed };
                yield break;
            }
            OwnSlot = aMaster ? (byte)1 : lInRoom ? OwnSlot : NextFreeSlot();
            RoomSlots |= (byte)(OwnSlot | 1);
            yield return LobbyEvent(0);
            if (!aMaster)
            {
                ConfigFlags = OtherHostFlags;
                yield return new byte[] { (byte)'G', ConfigFlags, (byte)'0', Speed };
                yield return new byte[] { (byte)'H' }.Concat(Icons).ToArray();
            }
        }

        /// <summary>
        /// The goals the other host has seen, and the seconds until it resumes after a goal.
        /// </summary>
        private int mOtherHostsGoals, mOtherHostsResumeIn;

        /// <summary>
        /// The game another car hosts runs on that host's clock, a second a second: down for a
        /// timed game, up for one played for goals. Its host pauses on a goal and resumes five
        /// seconds later, as a host's app does once the goal's clip and resume prompt are done.
        /// </summary>
        public void RunOtherHostsClock()
        {
            if (!OtherHost || OwnSlot == 1)
                return;
            if (State == 3 && GoalsA + GoalsB > mOtherHostsGoals)
            {
                State = 4;
                mOtherHostsResumeIn = 5;
            }
            else if (State == 4 && mOtherHostsResumeIn > 0 && --mOtherHostsResumeIn == 0)
                State = 3;
            mOtherHostsGoals = GoalsA + GoalsB;
            if (State == 3)
                TimeLeft = Math.Max(0, TimeLeft + ((ConfigFlags & 0b10) != 0 ? 1 : -1));
        }

        /// <summary>
        /// 'K': warnings, own slot, the room's slots.
        /// </summary>
        public byte[] LobbyEvent(int aWarnings)
        {
            return new byte[] { (byte)'K', (byte)(aWarnings | GoalWarnings), OwnSlot, RoomSlots };
        }

        /// <summary>
        /// The game actions of the host: start (from no goal), stop (a game running or paused),
        /// back to the lobby, pause, resume, and a goal's score up or down.
        /// </summary>
        private void Act(byte aAction)
        {
            switch (aAction)
            {
                case 0: GoalsA = GoalsB = 0; State = 3; break;
                case 1: State = State == 3 || State == 4 ? (byte)5 : State; break;
                case 2: State = 0; break;
                case 3: State = 4; break;
                case 6: State = 3; break;
                case 4: GoalsA++; break;
                case 5: GoalsA = Math.Max(0, GoalsA - 1); break;
                case 7: GoalsB++; break;
                case 8: GoalsB = Math.Max(0, GoalsB - 1); break;
            }
        }

        /// <summary>
        /// 'A', goals A and B, the time left in seconds (big-endian), the game state, the game
        /// configuration byte and the battery from 0 to 100.
        /// </summary>
        public virtual byte[] GameInfo()
        {
            return new byte[] { (byte)'A', (byte)GoalsA, (byte)GoalsB, (byte)(TimeLeft >> 8), (byte)TimeLeft, State, ConfigFlags, (byte)Battery };
        }
    }

    [JavaClass("com.garrarel.BluetoothBridge.NativeBridge")]
    public class BluetoothBridge
    {
        /// <summary>
        /// The first byte of a command, and of an event, as the C# bridge writes and reads them.
        /// </summary>
        private enum Command : byte
        {
            START_SCAN = 1, STOP_SCAN, CONNECT, DISCONNECT, READ_CHARACTERISTIC, WRITE_CHARACTERISTIC, SET_NOTIFICATIONS, READ_RSSI, AUTHENTICATE, START_OTA
        }

        private enum Event : byte
        {
            ADAPTER_ON = 1, ADAPTER_OFF, SCAN_RESULT, SCAN_SERVICE, SCAN_ENDED, CONNECTED, DISCONNECTED, CHARACTERISTIC_FOUND,
            DISCOVERY_ENDED, READ_ENDED, CHARACTERISTIC_CHANGED, NOTIFICATIONS_SET, RSSI_READ, AUTHENTICATION_ENDED, SESSION_REGISTERED,
            CRYPTO_FAILED, OTA_PROGRESS, OTA_COMPLETED, OTA_ABORTED, OTA_FAILED
        }
        /// <summary>
        /// The adapter's state and its cars, which the host sets.
        /// </summary>
        public static bool BluetoothOn = true;
        public static readonly List<SimulatedCar> Cars = new List<SimulatedCar>();

        public static BluetoothBridge mSingleton;

        public FastBuffer mCommand = new FastBuffer(512, ByteOrder.BIG_ENDIAN);
        public FastBuffer mBuffer = new FastBuffer(256, ByteOrder.BIG_ENDIAN);

        private AndroidJavaProxy mCallback;
        private int mReadIndex;
        private bool mScanning;
        private float mScanEnd;
        private float mNextAdvertising;
        private float mNextGameInfo;
        private SimulatedCar mUpdating;
        private string mUpdateVersion;
        private int mUpdateProgress;
        private float mNextUpdateStep;

        /// <summary>
        /// The adapter's own clock: it runs the scan in game time.
        /// </summary>
        private class Clock : MonoBehaviour
        {
            private void Update()
            {
                mSingleton?.Tick();
            }
        }

        /// <summary>
        /// Starts afresh with the cars given.
        /// </summary>
        public static void Reset(params SimulatedCar[] aCars)
        {
            BluetoothOn = true;
            Cars.Clear();
            Cars.AddRange(aCars);
            mSingleton = null;
        }

        public static void Init(AndroidJavaProxy aCallback, bool aUseMcpp)
        {
            mSingleton = new BluetoothBridge { mCallback = aCallback };
            var lClock = new GameObject("BluetoothBridgeClock");
            UnityEngine.Object.DontDestroyOnLoad(lClock);
            lClock.AddComponent<Clock>();
        }

        /// <summary>
        /// While scanning, the cars in range advertise every second; a scan with a timeout ends
        /// after it. Connected cars send their game info every second. An update moves on by a
        /// quarter every half second.
        /// </summary>
        private void Tick()
        {
            if (!BluetoothOn)
                return;
            if (mScanning && Time.time >= mNextAdvertising)
            {
                mNextAdvertising = Time.time + 1f;
                foreach (SimulatedCar lFound in Cars.Where(c => c.InRange && !c.Connected))
                {
                    Respond(Event.SCAN_RESULT, lFound.Address, lFound.Name, (byte)(sbyte)lFound.Rssi, lFound.ManufacturerData);
                    Respond(Event.SCAN_SERVICE, lFound.Address, SimulatedCar.MAIN_SERVICE);
                }
            }
            if (mScanning && mScanEnd > 0f && Time.time >= mScanEnd)
            {
                mScanning = false;
                Respond(Event.SCAN_ENDED);
            }
            if (Time.time >= mNextGameInfo)
            {
                mNextGameInfo = Time.time + 1f;
                foreach (SimulatedCar lCar in Cars.Where(c => c.Connected).ToList())
                {
                    lCar.RunOtherHostsClock();
                    Notify(lCar, lCar.GameInfo());
                }
            }
            if (mUpdating != null && Time.time >= mNextUpdateStep && mUpdateVersion == null)
            {
                mUpdating = null;
                Respond(Event.OTA_FAILED);
            }
            else if (mUpdating != null && Time.time >= mNextUpdateStep)
            {
                mNextUpdateStep = Time.time + 0.5f;
                mUpdateProgress += 25;
                Respond(Event.OTA_PROGRESS, (byte)mUpdateProgress);
                if (mUpdateProgress >= 100)
                {
                    SimulatedCar lCar = mUpdating;
                    mUpdating = null;
                    lCar.FirmwareVersion = mUpdateVersion;
                    lCar.Mcpp = true;
                    Respond(Event.OTA_COMPLETED);
                    LoseCar(lCar);
                }
            }
        }

        /// <summary>
        /// A firmware package is text that starts with "FIRMWARE " and the version it installs;
        /// the car refuses anything else half a second later. It reboots into the new version,
        /// which has MCPP, once done.
        /// </summary>
        private void StartUpdate(SimulatedCar aCar, byte[] aPackage)
        {
            string lText = aPackage == null ? "" : Encoding.ASCII.GetString(aPackage);
            bool lValid = aCar != null && aCar.Connected && lText.StartsWith("FIRMWARE ");
            mUpdating = aCar ?? new SimulatedCar();
            mUpdateVersion = lValid ? lText.Substring(9).Split('\n')[0].Trim() : null;
            mUpdateProgress = 0;
            mNextUpdateStep = Time.time + 0.5f;
            if (lValid)
                Respond(Event.OTA_PROGRESS, (byte)0);
        }

        public static bool IsBluetoothEnabled()
        {
            return BluetoothOn;
        }

        public static void EnableBluetooth(bool aEnable)
        {
            SetBluetooth(aEnable);
        }

        /// <summary>
        /// The adapter goes on or off, as the phone's settings would; cars connected are lost.
        /// </summary>
        public static void SetBluetooth(bool aOn)
        {
            BluetoothOn = aOn;
            if (!aOn)
            {
                foreach (SimulatedCar lCar in Cars.Where(c => c.Connected))
                    LoseCar(lCar);
            }
            mSingleton?.Respond(aOn ? Event.ADAPTER_ON : Event.ADAPTER_OFF);
        }

        /// <summary>
        /// The car drops the connection, as when switched off or out of range.
        /// </summary>
        public static void LoseCar(SimulatedCar aCar)
        {
            aCar.Connected = false;
            aCar.Authenticated = false;
            aCar.NotificationsOn = false;
            mSingleton?.Respond(Event.DISCONNECTED, aCar.Address);
        }

        /// <summary>
        /// The car sends a notification, if the app listens to it.
        /// </summary>
        public static void Notify(SimulatedCar aCar, byte[] aPacket)
        {
            if (aCar.Connected && aCar.NotificationsOn)
                mSingleton?.Respond(Event.CHARACTERISTIC_CHANGED, aCar.Address, SimulatedCar.MAIN_NOTIFY, aPacket);
        }

        public static void UploadOTAPackageBytes(string aAddress, byte[] aPayload, string aSigningKey, byte[] aSignature)
        {
            mSingleton.StartUpdate(Cars.FirstOrDefault(c => c.Address == aAddress), aPayload);
        }

        #region Commands

        private byte ReadByte()
        {
            return Marshal.ReadByte(new IntPtr(mCommand.getDirectBufferAddress() + mReadIndex++));
        }

        private string ReadString()
        {
            var lBytes = new byte[ReadByte()];
            for (int i = 0; i < lBytes.Length; ++i)
                lBytes[i] = ReadByte();
            return Encoding.UTF8.GetString(lBytes);
        }

        private byte[] ReadBytes()
        {
            var lBytes = new byte[(ReadByte() << 8) | ReadByte()];
            for (int i = 0; i < lBytes.Length; ++i)
                lBytes[i] = ReadByte();
            return lBytes;
        }

        private SimulatedCar Car(string aAddress)
        {
            return Cars.FirstOrDefault(c => c.Address == aAddress);
        }

        /// <summary>
        /// Reads one command from the command buffer and answers it.
        /// </summary>
        public static void ExecuteCommand()
        {
            mSingleton.Execute();
        }

        private void Execute()
        {
            mReadIndex = 0;
            var lCommand = (Command)ReadByte();
            SimulatedCar lCar;
            switch (lCommand)
            {
                case Command.START_SCAN:
                    byte lTimeout = ReadByte();
                    ReadString();
                    mScanning = BluetoothOn;
                    mScanEnd = lTimeout == 0 ? 0f : Time.time + lTimeout;
                    mNextAdvertising = Time.time;
                    break;
                case Command.STOP_SCAN:
                    mScanning = false;
                    break;
                case Command.CONNECT:
                    lCar = Car(ReadString());
                    if (lCar == null || !lCar.InRange || !BluetoothOn)
                        break;
                    lCar.Connected = true;
                    Respond(Event.CONNECTED, lCar.Address);
                    foreach (string lUuid in new[] { SimulatedCar.MAIN_WRITE, SimulatedCar.MAIN_NOTIFY, SimulatedCar.FACTORY_KEY, SimulatedCar.SESSION_KEY })
                        Respond(Event.CHARACTERISTIC_FOUND, lCar.Address, lUuid);
                    Respond(Event.DISCOVERY_ENDED, lCar.Address);
                    break;
                case Command.DISCONNECT:
                    lCar = Car(ReadString());
                    if (lCar != null && lCar.Connected)
                        LoseCar(lCar);
                    break;
                case Command.READ_CHARACTERISTIC:
                    lCar = Car(ReadString());
                    string lRead = ReadString();
                    if (lCar != null && lCar.Connected)
                        Respond(Event.READ_ENDED, lCar.Address, lRead, lRead == SimulatedCar.FACTORY_KEY ? Encoding.ASCII.GetBytes(lCar.Address.PadRight(16, '0')) : new byte[0]);
                    break;
                case Command.WRITE_CHARACTERISTIC:
                    lCar = Car(ReadString());
                    string lWritten = ReadString();
                    byte[] lData = ReadBytes();
                    if (lCar == null || !lCar.Connected)
                        break;
                    if (lWritten == SimulatedCar.SESSION_KEY)
                    {
                        lCar.Authenticated = true;
                        Respond(Event.SESSION_REGISTERED, lCar.Address, (byte)0);
                    }
                    else if (lWritten == SimulatedCar.MAIN_WRITE)
                    {
                        foreach (byte[] lNotification in lCar.Handle(lData).ToList())
                            Notify(lCar, lNotification);
                    }
                    break;
                case Command.SET_NOTIFICATIONS:
                    lCar = Car(ReadString());
                    string lNotify = ReadString();
                    bool lEnable = ReadByte() != 0;
                    if (lCar == null || !lCar.Connected)
                        break;
                    lCar.NotificationsOn = lEnable;
                    Respond(Event.NOTIFICATIONS_SET, lCar.Address, lNotify, (byte)(lEnable ? 1 : 0));
                    if (lEnable)
                        Notify(lCar, lCar.GameInfo());
                    break;
                case Command.READ_RSSI:
                    lCar = Car(ReadString());
                    if (lCar != null && lCar.Connected)
                        Respond(Event.RSSI_READ, lCar.Address, (byte)(sbyte)lCar.Rssi);
                    break;
                case Command.START_OTA:
                    lCar = Car(ReadString());
                    string lPackage = ReadString();
                    StartUpdate(lCar, File.Exists(lPackage) ? File.ReadAllBytes(lPackage) : null);
                    break;
                case Command.AUTHENTICATE:
                    lCar = Car(ReadString());
                    ReadBytes();
                    ReadBytes();
                    if (lCar != null && lCar.Connected)
                        Respond(Event.AUTHENTICATION_ENDED, lCar.Address, (byte)0, Encoding.ASCII.GetBytes(lCar.Name.PadRight(32, '0')));
                    break;
            }
        }

        #endregion

        #region Responses

        /// <summary>
        /// Writes one event (its code, then strings, bytes and byte arrays in the bridge's layout)
        /// after the length byte of the response buffer, and tells the C# side to read it.
        /// </summary>
        private void Respond(Event aEvent, params object[] aFields)
        {
            var lPayload = new List<byte> { (byte)aEvent };
            foreach (object lField in aFields)
            {
                switch (lField)
                {
                    case string lText:
                        byte[] lBytes = Encoding.UTF8.GetBytes(lText);
                        lPayload.Add((byte)lBytes.Length);
                        lPayload.AddRange(lBytes);
                        break;
                    case byte[] lData:
                        lPayload.Add((byte)(lData.Length >> 8));
                        lPayload.Add((byte)lData.Length);
                        lPayload.AddRange(lData);
                        break;
                    default:
                        lPayload.Add((byte)lField);
                        break;
                }
            }
            IntPtr lAddress = new IntPtr(mBuffer.getDirectBufferAddress());
            Marshal.WriteByte(lAddress, (byte)lPayload.Count);
            Marshal.Copy(lPayload.ToArray(), 0, lAddress + 1, lPayload.Count);
            mCallback.Invoke("ReadCommand", new object[0]);
        }

        #endregion
    }
}
