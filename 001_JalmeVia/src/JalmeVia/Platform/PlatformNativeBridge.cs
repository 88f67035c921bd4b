/*
 * Abstract base for platform bridges: subclasses supply the permission name map and the actual
 * native call, and this class handles lazy lookup and argument packing. A call with a response
 * callback becomes a plain call whose arguments are the call id, the caller's arguments, then the
 * callback's GameObject name and method name, so the native side can answer by name. Dispose
 * clears the map, then runs the subclass hook.
 */
using System;
using System.Collections.Generic;

namespace JalmeVia.Platform
{
    // base class to act as an interface for platform specific implementations
    public abstract class PlatformNativeBridge
    {
        protected Dictionary<EPlatformPermission, string> mPlatformPermissionMap;

        public abstract void OpenAppSettings();
        public abstract void OpenSystemSettings(ESystemSettingsSection aSection);
        
        protected PlatformNativeBridge()
        {
        }

        public void Dispose()
        {
            mPlatformPermissionMap?.Clear();

            OnDispose();
        }
        
        /// <summary>
        /// Builds the map on first use; a permission missing from the map returns null.
        /// </summary>
        public string GetPermissionName(EPlatformPermission aPermission)
        {
            if (mPlatformPermissionMap == null)
            {
                mPlatformPermissionMap = InitializePermissionMap();
            }
            mPlatformPermissionMap.TryGetValue(aPermission, out var permissionName);
            return permissionName;
        }

        protected abstract Dictionary<EPlatformPermission, string> InitializePermissionMap();

        public void CallNativeFunction(string aFunctionName, params object[] aArguments)
        {
            OnNativeFunctionCall(aFunctionName, aArguments);
        }

        public void CallNativeFunction(int aCallId, string aFunctionName, Action<string> aResponseCallback, params object[] aArguments)
        {
            // Requires the callback's Target to be a MonoBehaviour; its GameObject name and the
            // method name are what get passed on.
            string callbackObjectName = ((UnityEngine.MonoBehaviour)aResponseCallback.Target).gameObject.name;
            string callbackName = aResponseCallback.Method.Name;

            OnNativeFunctionCall(aCallId, aFunctionName, callbackObjectName, callbackName, aArguments);
        }

        protected virtual void OnNativeFunctionCall(int aCallId, string aFunctionName, string aCallbackObjectName, string aCallbackName, params object[] aArguments)
        {
            OnNativeFunctionCallInternal(aCallId, aFunctionName, aCallbackObjectName, aCallbackName, aArguments);
        }

        protected abstract void OnNativeFunctionCall(string aFunctionName, params object[] aArguments);

        protected virtual void OnDispose() {}

        private void OnNativeFunctionCallInternal(int aCallId, string aFunctionName, string aCallbackObjectName, string aCallbackName, object[] aArguments)
        {
            // Three extra slots: e.g. id 7 with arguments ("p", 2, true) becomes [7, "p", 2, true,
            // objectName, methodName].
            object[] argumentsRedirect = new object[aArguments.Length + 3];

            int arrayIndex = 0;
            argumentsRedirect[arrayIndex++] = aCallId;

            for (int i = 0; i < aArguments.Length; ++i)
            {
                argumentsRedirect[arrayIndex++] = aArguments[i];
            }

            argumentsRedirect[arrayIndex++] = aCallbackObjectName;
            argumentsRedirect[arrayIndex] = aCallbackName;
            
            OnNativeFunctionCall(aFunctionName, argumentsRedirect);
        }
    }
}
