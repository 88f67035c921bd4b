/*
 * Sends Android platform requests to static methods of one Java class, whose handle is made in the
 * constructor and disposed in OnDispose. Settings requests, the permission map and the generic
 * function hook each turn a platform-neutral request into Android strings before forwarding it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeVia.Platform
{
    public class NativeBridge_Android : PlatformNativeBridge
    {
        private readonly AndroidJavaObject mJavaBridge;

        public static int PermissionRequestCode = 42;

        public NativeBridge_Android()
        {
            mJavaBridge = new AndroidJavaClass("com.garrarel.devicenative.NativeBridge");
        }

        public override void OpenAppSettings()
        {
            AssertJavaBridgeInitialized();
            mJavaBridge.CallStatic("OpenAppSettings");
        }

        /// <summary>
        /// Starts from the general settings action; only the Location section switches to the
        /// location source settings action, and every other section opens the general page.
        /// </summary>
        public override void OpenSystemSettings(ESystemSettingsSection aSection)
        {
            var jAction = "android.settings.SETTINGS";

            switch (aSection)
            {
                case ESystemSettingsSection.Location: jAction = "android.settings.LOCATION_SOURCE_SETTINGS"; break;
            }

            mJavaBridge.CallStatic("OpenSystemSettings", jAction);
        }

        /// <summary>
        /// The null-conditional call lets disposal finish without throwing when no handle is held.
        /// </summary>
        protected override void OnDispose()
        {
            mJavaBridge?.Dispose();
        }

        /// <summary>
        /// Only Location is mapped, to the coarse location permission, so any other permission has
        /// no Android name here.
        /// </summary>
        protected override Dictionary<EPlatformPermission, string> InitializePermissionMap()
        {
            var vMap = new Dictionary<EPlatformPermission, string>();
            vMap.Add(EPlatformPermission.Location, "android.permission.ACCESS_COARSE_LOCATION");

            return vMap;
        }

        /// <summary>
        /// The name and arguments go unchanged into a static Java call, after the handle check.
        /// </summary>
        protected override void OnNativeFunctionCall(string aFunctionName, params object[] aArguments)
        {
            AssertJavaBridgeInitialized();
            mJavaBridge.CallStatic( aFunctionName, aArguments);
        }

        private void AssertJavaBridgeInitialized()
        {
            if (mJavaBridge == null)
                throw new NullReferenceException("Native Java Bridge not initialized!");
        }
    }
}
