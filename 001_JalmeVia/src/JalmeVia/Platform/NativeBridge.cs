using System.Collections.Generic;
using UnityEngine;
using Core;

namespace JalmeVia.Platform
{
    /// <summary>
    /// Scene-level singleton that forwards permission requests and settings screens to the Android
    /// Java side and routes the replies back to C# callbacks.
    /// </summary>
    public class NativeBridge : MonoSingleton<NativeBridge>
    {
        private PlatformNativeBridge mPlatformNativeBridge;

        // stores delegates that were passed as callback from native functions call
        private readonly Dictionary<int, System.Delegate> m_DelegateMap = new Dictionary<int, System.Delegate>();

        protected override void Init()
        {
            mPlatformNativeBridge = new NativeBridge_Android();
        }

        private void OnDestroy()
        {
            if (mPlatformNativeBridge != null)
            {
                mPlatformNativeBridge.Dispose();
                mPlatformNativeBridge = null;
            }
        }

        public void RequestPermission(
            EPlatformPermission aPermission, 
            EPermissionRequestCode aRequestCode, 
            System.Action<EPermissionRequestResult> aResponseCallback,
            bool aShowAppInfoIfNeeded = true)
        {
            AssertBridgeInitialized();

            // store the delegate in the delegate map until the native callback has been received
            var delegateHashCode = aResponseCallback.GetHashCode();
            // Assigning by index means a second request with the same callback overwrites the
            // first entry instead of throwing.
            m_DelegateMap[delegateHashCode] = aResponseCallback;

            var permissionName = mPlatformNativeBridge.GetPermissionName(aPermission);

            // A permission mapped to an empty name, such as Notifications on Android, is reported
            // as Granted at once without calling native code.
            if (string.IsNullOrEmpty(permissionName))
            {
                // the permission we want to query is not defined
                // inform the caller and remove the delegate from the map
                m_DelegateMap.Remove(delegateHashCode);
                aResponseCallback.Invoke(EPermissionRequestResult.Granted);
                return;
            }

            // The lambda's target must be this MonoBehaviour, because CallNativeFunction reads the
            // GameObject name and method name from it so the Java side can call back by name.
            mPlatformNativeBridge.CallNativeFunction(delegateHashCode, "RequestPermission", (aResponse) =>
            {
                string[] responseArguments;
                
                // We received a callback from the native part, extract the fitting action 
                // from the delegate map and call it, also remove it from the map.
                var delegateObject = GetDelegateFromResponse(aResponse, out responseArguments);
                if (delegateObject == null)
                {
                    return;
                }
                
                // The first argument after the call id is the integer value of
                // EPermissionRequestResult.
                EPermissionRequestResult requestResult = (EPermissionRequestResult)int.Parse(responseArguments[0]);
                delegateObject.DynamicInvoke(requestResult);
            }, permissionName, (int)aRequestCode, aShowAppInfoIfNeeded);
        }
        
        public void OpenAppSettings()
        {
            AssertBridgeInitialized();
            
            mPlatformNativeBridge.OpenAppSettings();
        }

        public void OpenSystemSettings(ESystemSettingsSection aSection)
        {
            AssertBridgeInitialized();
            
            mPlatformNativeBridge.OpenSystemSettings(aSection);
        }

        private void AssertBridgeInitialized()
        {
            if (mPlatformNativeBridge == null)
            {
                throw new System.NullReferenceException("Native Java Bridge not initialized!");
            }
        }

        /// <summary>
        /// Parses a reply shaped like "callId;arg0;arg1". For example, "12345;0" gives id 12345 and
        /// the arguments ["0"]. A non-numeric id gives null and no arguments. A matched delegate is
        /// removed so each one fires at most once.
        /// </summary>
        private System.Delegate GetDelegateFromResponse(string aResponse, out string[] aArguments)
        {
            string[] components = aResponse.Split(';');

            // Can't continue without bridged call id and action name (otherwise would just crash)
            if (!int.TryParse(components[0], out int callId))
            {
                aArguments = new string[0];
                return null;
            }

            int argumentsCount = components.Length - 1;
            aArguments = new string[argumentsCount];
            System.Array.Copy(components, 1, aArguments, 0, argumentsCount);

            System.Delegate delegateObject;
            if (m_DelegateMap.TryGetValue(callId, out delegateObject))
            {
                m_DelegateMap.Remove(callId);
            }

            return delegateObject;
        }
    }
}
