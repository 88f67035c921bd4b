// Stand-ins for the Java side of the Unity player (com.unity3d.player.UnityPlayer) and of the
// devicenative plug-in (com.garrarel.devicenative.NativeBridge): permission requests answered through
// UnitySendMessage, settings pages recorded. Not Java, no phone.
using System.Collections.Generic;
using UnityEngine;

namespace Outside.Java
{
    [JavaClass("com.unity3d.player.UnityPlayer")]
    public static class UnityPlayer
    {
        public sealed class Activity
        {
        }

        public static readonly Activity currentActivity = new Activity();

        /// <summary>
        /// Calls the method on the game object of that name with the message.
        /// </summary>
        public static void UnitySendMessage(string aObjectName, string aMethodName, string aMessage)
        {
            GameObject.Find(aObjectName)?.SendMessage(aMethodName, aMessage);
        }
    }

    [JavaClass("com.garrarel.devicenative.NativeBridge")]
    public static class DeviceNative
    {
        /// <summary>
        /// What the phone answers to a permission request (EPermissionRequestResult: 0 denied,
        /// 1 granted, 2 show why), which the host sets; granted unless it says otherwise.
        /// </summary>
        public static int PermissionAnswer = 1;

        /// <summary>
        /// The settings pages the game asked for, oldest first: "app" for its own page, else the
        /// system action.
        /// </summary>
        public static readonly List<string> SettingsOpened = new List<string>();

        /// <summary>
        /// The phone shows a settings page, the app paused behind it, until the user returns.
        /// </summary>
        public static bool InSettings;

        public static void Reset()
        {
            PermissionAnswer = 1;
            InSettings = false;
            SettingsOpened.Clear();
        }

        public static void OpenAppSettings()
        {
            SettingsOpened.Add("app");
        }

        public static void OpenSystemSettings(string aAction)
        {
            SettingsOpened.Add(aAction);
        }

        /// <summary>
        /// Answers "callId;result" to the callback the request names.
        /// </summary>
        public static void RequestPermission(int aCallId, string aPermission, int aRequestCode, bool aShowAppInfoIfNeeded, string aCallbackObject, string aCallbackMethod)
        {
            UnityPlayer.UnitySendMessage(aCallbackObject, aCallbackMethod, aCallId + ";" + PermissionAnswer);
        }
    }
}
