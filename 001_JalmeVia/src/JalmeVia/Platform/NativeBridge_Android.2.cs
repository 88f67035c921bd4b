using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Assertions;


namespace JalmeVia.Platform
{
	/// <summary>
	/// Android implementation. Every native call is a static method on the Java class named in the
	/// constructor.
	/// </summary>
	public class NativeBridge_Android : PlatformNativeBridge
	{
		private AndroidJavaClass m_Class;

		public NativeBridge_Android()
		{
			// The Java bridge class must be present in the build, or the calls below cannot reach
			// it.
			m_Class = new AndroidJavaClass("libs.powerslide.bridge.NativeBridge");
			Assert.IsNotNull(m_Class);
		}
		
		public static int PermissionRequestCode = 42;
		
		public override void OpenAppSettings()
        {
			// refer to: https://developer.android.com/reference/android/provider/Settings#ACTION_APPLICATION_DETAILS_SETTINGS
			var eventIntent = new AndroidJavaObject("android.content.Intent", "android.settings.APPLICATION_DETAILS_SETTINGS");
			var packageName = Application.identifier;
			// The "package" scheme URI makes the settings screen open on this app's own details
			// page.
			AndroidJavaObject uri = new AndroidJavaClass("android.net.Uri").CallStatic<AndroidJavaObject>("fromParts", "package", packageName, null);

			eventIntent.Call<AndroidJavaObject>("setData", uri);
			CallNativeFunction("StartActivity", eventIntent);
		}
		
		public override void OpenSystemSettings(ESystemSettingsSection aSection)
		{
			AndroidJavaObject eventIntent = null;
			// Only Permissions has an intent. Any other section does nothing.
			switch (aSection)
			{
				case ESystemSettingsSection.Permissions:
					eventIntent = new AndroidJavaObject("android.content.Intent", "android.intent.action.MANAGE_APP_PERMISSIONS");

					eventIntent.Call<AndroidJavaObject>("putExtra", "android.intent.extra.PACKAGE_NAME", Application.identifier);
					break;
			}

			if (eventIntent != null)
			{
				CallNativeFunction("StartActivity", eventIntent);
			}
		}

		protected override Dictionary<EPlatformPermission, string> InitializePermissionMap()
		{
			return new Dictionary<EPlatformPermission, string>
					   {
						   { EPlatformPermission.Bluetooth,						"android.permission.BLUETOOTH"},
						   { EPlatformPermission.Bluetooth_Admin,				"android.permission.BLUETOOTH_ADMIN"},
						   { EPlatformPermission.Bluetooth_Connect,				"android.permission.BLUETOOTH_CONNECT"},
						   { EPlatformPermission.Bluetooth_Scan,				"android.permission.BLUETOOTH_SCAN"},
						   { EPlatformPermission.Coarse_Location,				"android.permission.ACCESS_COARSE_LOCATION"},
						   { EPlatformPermission.Fine_Location,					"android.permission.ACCESS_FINE_LOCATION"},
						   { EPlatformPermission.Notifications,					""},
						   { EPlatformPermission.Write_External_Storage,		"android.permission.WRITE_EXTERNAL_STORAGE"},
						   { EPlatformPermission.Read_External_Storage,			"android.permission.READ_EXTERNAL_STORAGE"},
					   };
		}

		/// <summary>
		/// Releases the Java class handle. After this, native calls are silently skipped by the
		/// null check below.
		/// </summary>
		protected override void OnDispose()
		{
			m_Class?.Dispose();
			m_Class = null;
		}
		
		// internal
		protected override void OnNativeFunctionCall(string aFunctionName, params object[] aArguments)
        {
            m_Class?.CallStatic(aFunctionName, aArguments);
		}

	}
}
