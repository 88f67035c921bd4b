/*
 * Debug overlay and file logger for Bluetooth traffic with the connected robot. It hooks the
 * robot's CommandBytesSent event and the device manager's NotificationReceived event, keeps the
 * most recent bytes per command letter and per notification type, and writes each one to a file
 * through a static FileLogger. OnGUI draws a window listing those bytes with a Resend button per
 * command, plus buttons that build and send test commands. When a new device connects, the command
 * hook moves from the old robot to the new one; OnDestroy unhooks both events.
 */
using GarraRel.Bluetooth.Commands;
using GarraRel.Bluetooth.Device;
using GarraRel.Utility.Common;
using GarraRel.Utility.Extensions;
using GarraRel.Utility.Unity.Debugging;
using JalmeVia.Bluetooth.Commands;
using JalmeVia.Bluetooth.Controllers;
using JalmeVia.GameManagement;
using JalmeVia.GameManagement.Communications;
using JalmeVia.ProfileManagement;
using System.Collections.Generic;
using System.IO;
using ToolkitEvent;
using UnityEngine;
using Core;

namespace JalmeVia.Bluetooth.Debugging
{
    public class DeviceMonitor : MonoBehaviour
    {
        /// <summary>
        /// Static so LogToFile can be called without an instance; it is created in Awake, and
        /// LogToFile does nothing before then.
        /// </summary>
        private static FileLogger mFileLogger;

        /// <summary>
        /// LogFilePath is combined with Application.persistentDataPath in Awake to name the log
        /// file.
        /// </summary>
        [Header("File Logging")]
        public string LogFilePath;

        /// <summary>
        /// Robot whose sent commands are tracked and used for sending; null until a device with a
        /// robot is registered.
        /// </summary>
        private Robot mRobot;

        /// <summary>
        /// Keys are the first byte of each command packet, matching the letters the command classes
        /// write; a sent packet whose first byte is not listed is neither logged nor shown.
        /// </summary>
        private enum RobotCommands : byte
        {
            SetIcon = (byte)'C',
            SetGameConfig = (byte)'G',
            Invitation = (byte)'I',
            MasterSlaveAcceptReject = (byte)'X',
            GameCommand = (byte)'D',
            RequestTime = (byte)'T',
            Enable_2_4G = (byte)'E',
            Message = (byte)'W',
            LobbyWarning = (byte)'K'
        }

        [Header("Debug GUI")]
        public bool m_DisplayDebugGUI = true;
        public Rect m_DebugWindowRect = new Rect(100, 100, 2700, 900);

        private readonly int m_DebugWindowId = DebugWindow.GetNewId();
        private readonly GUIContent m_DebugTitle = new GUIContent("Device Monitor");
        /// <summary>
        /// Filled in Awake with a 15-byte zero array per key; a zero first byte marks a command
        /// never captured, which keeps its Resend button disabled.
        /// </summary>
        private readonly Dictionary<RobotCommands, byte[]> mLastRobotCommandBytes = new Dictionary<RobotCommands, byte[]>();
        /// <summary>
        /// Written from the notification handler and read while drawing, both under a lock on this
        /// dictionary.
        /// </summary>
        private readonly Dictionary<NotificationType, byte[]> mLastNotificationBytes = new Dictionary<NotificationType, byte[]>();


        /// <summary>
        /// Static entry point for other code; silent until a DeviceMonitor has run Awake and
        /// created the logger.
        /// </summary>
        public static void LogToFile(string aTag, string aMessage, DebugLogger.ELogLevel aELogLevel = DebugLogger.ELogLevel.Info, params object[] aArgs)
        {
            if (mFileLogger != null)
            {
                mFileLogger.Log(aTag, aMessage, aELogLevel, aArgs);
            }
        }

        /// <summary>
        /// Flips the GUI flag on the first DeviceMonitor found in the scene; does nothing if there
        /// is none.
        /// </summary>
        public static void ToggleDisplay()
        {
            DeviceMonitor debugComponent = FindObjectOfType<DeviceMonitor>();
            if (debugComponent != null)
            {
                debugComponent.m_DisplayDebugGUI = !debugComponent.m_DisplayDebugGUI;
            }
        }

        private void Awake()
        {
            foreach (var commandId in EnumUtility.GetValues<RobotCommands>())
            {
                mLastRobotCommandBytes.Add(commandId, new byte[15]);
            }

            foreach (var notificationId in EnumUtility.GetValues<NotificationType>())
            {
                mLastNotificationBytes.Add(notificationId, new byte[15]);
            }

            // default to disabled
            m_DisplayDebugGUI = false;

            MonoSingleton<EventManager>.Instance.AddListener<DeviceInfo>(EGlobalEvent.OnDeviceConnected, OnDeviceConnected);

            // Picks up a device that is already connected, so its traffic is tracked even if the
            // connect event fired before this component woke.
            RegisterRobot(MonoSingleton<DeviceManager>.Instance.ConnectedDevice);

			// The logger exists before NotificationReceived is hooked, so incoming notifications
			// are logged from the first one.
			mFileLogger = new FileLogger(Path.Combine(UnityEngine.Application.persistentDataPath, LogFilePath));
            MonoSingleton<DeviceManager>.Instance.NotificationReceived += OnDeviceNotificationReceived;
		}

        private void OnDestroy()
        {
            MonoSingleton<EventManager>.Instance.RemoveListener<DeviceInfo>(EGlobalEvent.OnDeviceConnected, OnDeviceConnected);

            if (mRobot != null)
            {
                mRobot.CommandBytesSent -= OnRobotCommandBytesSent;
            }
            // Only unhooks when the device manager singleton still exists.
            if (MonoSingleton<DeviceManager>.IsInstantiated)
            {
                MonoSingleton<DeviceManager>.Instance.NotificationReceived -= OnDeviceNotificationReceived;
            }
        }

        private void OnGUI()
        {
            // Draw returns the possibly moved rect, which is kept so the window holds its
            // position; the last argument lets the window set the display flag.
            if (m_DisplayDebugGUI)
                m_DebugWindowRect = DebugWindow.Draw(m_DebugWindowId, m_DebugWindowRect, OnDebugGUI, m_DebugTitle, aDisplay => m_DisplayDebugGUI = aDisplay);
        }

        private void OnDebugGUI()
        {
            using (new GUILayout.HorizontalScope())
            {
                using (new GUILayout.VerticalScope())
                {
                    GUILayout.Label("Commands", "BoldLabel");

                    using (new GUILayout.HorizontalScope())
                    {
                        GUILayout.Label("Drive:", "MiniLabel", GUILayout.Width(380));
                        // Drive packets start with 'M' or 'P', which RobotCommands lacks, so the
                        // shared drive array is shown directly instead.
                        GUILayout.Label(DirectDriveCommand.CurrentBytes.ToLiteralString("{0:00}"), "MiniLabel", GUILayout.Width(800));
                    }

                    // look at other bt commands
                    foreach (var lastCommandBytes in mLastRobotCommandBytes)
                    {
                        using (new GUILayout.HorizontalScope())
                        {
                            GUILayout.Label(lastCommandBytes.Key + ":", "MiniLabel", GUILayout.Width(380));
                            GUILayout.Label(lastCommandBytes.Value.ToLiteralString("{0:00}"), "MiniLabel", GUILayout.Width(800));

                            // Resend is greyed out without a robot or before any packet with that
                            // letter is captured; GUI.enabled is restored right after so later
                            // controls stay active.
                            GUI.enabled = mRobot != null && lastCommandBytes.Value[0] != 0;
                            if (GUILayout.Button("Resend", "MiniButton", GUILayout.Width(70)) && mRobot != null)
                            {
                                // Sends a copy of the stored bytes rather than the stored array
                                // itself.
                                var bytesToSend = new byte[lastCommandBytes.Value.Length];
                                lastCommandBytes.Value.CopyTo(bytesToSend, 0);
                                mRobot.SendCommand(bytesToSend, null);
                            }
                            GUI.enabled = true;
                        }
                    }
                }

                using (new GUILayout.VerticalScope())
                {
                    GUILayout.Label("Notifications", "BoldLabel");
                    lock (mLastNotificationBytes)
                    {
                        foreach (var lastNotificationBytes in mLastNotificationBytes)
                        {
                            using (new GUILayout.HorizontalScope())
                            {
                                GUILayout.Label(lastNotificationBytes.Key + ":", "MiniLabel", GUILayout.Width(300));
                                GUILayout.Label(lastNotificationBytes.Value.ToLiteralString("{0:00}"), "MiniLabel", GUILayout.Width(800));

                            }
                        }
                    }
                }
            }

            using (new GUILayout.HorizontalScope())
            {
                var buttonStyle = new GUIStyle(GUI.skin.button)
                {
                    fixedHeight = 150
                };
                var actionButtonStyle = new GUIStyle(GUI.skin.button)
                {
                    fontSize = 30,
                    fixedWidth = 100,
                    fixedHeight = 70
                };

                // Pushes the test buttons to the right of a 900-pixel gap.
                GUILayout.Space(900);

                using (new GUILayout.VerticalScope())
                {
                    if (GUILayout.Button(GameManager.Instance.GameCommunicationsEnabled ? "Disable 2.4Ghz Communications" : "Enable 2.4Ghz Communications", "BigToggle"))
                    {
                        GameManager.Instance.GameCommunicationsEnabled = !GameManager.Instance.GameCommunicationsEnabled;
                    }

                    using (new GUILayout.HorizontalScope())
                    {
                        if (GUILayout.Button("MASTER", buttonStyle))
                        {
                            // Sent with the default countdown of zero, so the countdown bytes are
                            // 0 and 0.
                            SendCommand(new MasterSlaveSelectCommand_Packet2()
                            {
                                Hosting = MasterSlaveSelectCommand_Packet2.HostingType.Master
                            });
                        }
                        if (GUILayout.Button("ACCEPT", buttonStyle))
                        {
                            SendCommand(new AcceptRejectSelectCommand_Packet6()
                            {
                                PlayerAccept = AcceptRejectSelectCommand_Packet6.PlayerJoinAccept.Accept
                            });
                        }
                        if (GUILayout.Button("INVITE", buttonStyle))
                        {
                            SendCommand(new GameInviteCommand_Packet4());
                        }
                        if (GUILayout.Button("GC - MULTI", buttonStyle))
                        {
                            // RoomId is left at 0, so the room byte goes out as '0'.
                            SendCommand(new SetGameConfigurationCommand_Packet3()
                            {
                                Configuration = GameManager.Instance.GetDefaultGameConfiguration(EGameMode.Multiplayer).Config,
                                CarSpeed = EControlSpeed.Normal
                            });
                        }
                    }

                    using (new GUILayout.HorizontalScope())
                    {
                        if (GUILayout.Button("SET ICON", buttonStyle))
                        {
                            // UnityEngine.Random.Range with ints excludes the upper bound, so the
                            // +1 makes the last icon config reachable: ids run from 1 to the
                            // number of configs.
                            ProfileManager.Instance.SetPlayerAvatarId(Random.Range(1, ProfileManager.Instance.GetAvatarIconConfigs().Length + 1));
                        }
                        if (GUILayout.Button("SLAVE", buttonStyle))
                        {
                            SendCommand(new MasterSlaveSelectCommand_Packet2()
                            {
                                Hosting = MasterSlaveSelectCommand_Packet2.HostingType.Slave
                            });
                        }
                        if (GUILayout.Button("REJECT", buttonStyle))
                        {
                            SendCommand(new AcceptRejectSelectCommand_Packet6()
                            {
                                PlayerAccept = AcceptRejectSelectCommand_Packet6.PlayerJoinAccept.Reject
                            });
                        }
                        if (GUILayout.Button("GC - TRAINING", buttonStyle))
                        {
                            SendCommand(new SetGameConfigurationCommand_Packet3()
                            {
                                Configuration = GameManager.Instance.GetDefaultGameConfiguration(EGameMode.Training).Config,
                                CarSpeed = EControlSpeed.Normal
                            });
                        }
                    }

                    using (new GUILayout.HorizontalScope())
                    {
                        GUILayout.FlexibleSpace();

                        // One button per GameAction value, each sending a packet with that action.
                        GameActionCommand_Packet7.GameAction[] actions = EnumUtility.GetValues<GameActionCommand_Packet7.GameAction>();
                        for (int i = 0; i < actions.Length; ++i)
                        {
                            if (GUILayout.Button(actions[i].ToString(), actionButtonStyle))
                            {
                                SendCommand(new GameActionCommand_Packet7() { Action = actions[i] });
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Ignores a null device; otherwise mRobot is replaced even by a null robot, and the event
        /// is hooked only when a robot exists.
        /// </summary>
        private void RegisterRobot(DeviceInfo aDevice)
        {
            if (aDevice == null)
            {
                return;
            }

            mRobot = aDevice.Robot;
            if (mRobot != null)
            {
                mRobot.CommandBytesSent += OnRobotCommandBytesSent;
            }
        }

        /// <summary>
        /// Unhooks the previous robot before registering the new one so the old robot's sends stop
        /// arriving here.
        /// </summary>
        private void OnDeviceConnected(DeviceInfo aDevice)
        {
            if (mRobot != null)
            {
                mRobot.CommandBytesSent -= OnRobotCommandBytesSent;
            }

            RegisterRobot(aDevice);
        }

        /// <summary>
        /// Drops the command when no robot is registered.
        /// </summary>
        private void SendCommand(RobotCommand aCommand)
        {
            if (mRobot != null)
            {
                mRobot.SendCommand(aCommand);
            }
        }

        /// <summary>
        /// Only packets whose first byte is a RobotCommands value are logged and stored; the
        /// received array itself is stored, replacing the placeholder.
        /// </summary>
        private void OnRobotCommandBytesSent(byte[] aBytes)
        {
            var commandId = (RobotCommands)aBytes[0];
            if (mLastRobotCommandBytes.ContainsKey(commandId))
            {
                LogToFile("Send", "({0}) - {1}", DebugLogger.ELogLevel.Info, commandId, aBytes.ToLiteralString());

                mLastRobotCommandBytes[commandId] = aBytes;
            }
        }

        /// <summary>
        /// Unlike commands, every notification is logged and stored, adding a new key if its first
        /// byte is not a listed NotificationType; it takes the same lock the GUI reads under.
        /// </summary>
        private void OnDeviceNotificationReceived(byte[] aBytes)
        {
            var notificationId = (NotificationType)aBytes[0];
            LogToFile("Receive", "({0}) - {1}", DebugLogger.ELogLevel.Info, notificationId, aBytes.ToLiteralString());

            lock (mLastNotificationBytes)
            {
                mLastNotificationBytes[notificationId] = aBytes;
            }
        }
    }
}
