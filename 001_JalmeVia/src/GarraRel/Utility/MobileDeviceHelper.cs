/*
 * Device check that looks for a fixed model code inside the operating-system string Unity reports.
 */
using UnityEngine;

namespace GarraRel.Utility
{
	public class MobileDeviceHelper
	{
		public static bool IsSamsungS6()
		{
			return SystemInfo.operatingSystem.Contains("G920W8");
		}
	}
}
