/*
 * Static helpers for TextMeshPro labels and display strings: text looked up through I2
 * Localization, integers grouped by thousands with a space, and millisecond durations as short "h
 * m s" text.
 */
using System;
using System.Globalization;
using I2.Loc;
using TMPro;
using UnityEngine;

public class LocUtils
{

	#region Static Functions

	public static void SetTextFromLoc(TextMeshProUGUI aLabel, string aLocId, string aPlaceholder = "Loc Missing!!!")
	{
		if (!string.IsNullOrEmpty(aLocId))
		{
			// The lookup runs twice. When it gives null or empty, the id itself is shown; an empty
			// id shows the placeholder instead.
			if (!string.IsNullOrEmpty(ScriptLocalization.Get(aLocId)))
				aLabel.text = ScriptLocalization.Get(aLocId);
			else
				aLabel.text = aLocId;
		}
		else
			aLabel.text = aPlaceholder;
	}

	public static void FormatDigitSeparation(TextMeshProUGUI aLabel, int aNumber, string aPrefix = "", string aSuffix = "")
	{
		// "#,0" groups thousands with the space separator from mDigitFormat: 1234567 becomes "1
		// 234 567", and 0 stays "0".
		aLabel.text = aPrefix + aNumber.ToString("#,0", mDigitFormat) + aSuffix;
	}
	
	public static string FormatDigitSeparation(long aNumber)
	{
		return aNumber.ToString("#,0", mDigitFormat);
	}

	public static string GetRemainingTime(long aTime)
	{
		var returnVal = string.Empty;
		var ts = TimeSpan.FromMilliseconds(aTime);
		// Uses the TimeSpan's hour, minute and second components: 3 723 000 ms gives "1h 2m", 3
		// 600 000 gives "1h", 125 000 gives "2m 5s", and anything under a second gives "0s".
		if (ts.Hours > 0) {
			if (ts.Minutes > 0)
				returnVal = string.Format("{0}h {1}m", ts.Hours.ToString("0"), ts.Minutes.ToString("0"));
			else
				returnVal = string.Format("{0}h", ts.Hours.ToString("0"));
		}
		else if (ts.Minutes > 0)
		{
			returnVal = string.Format("{0}m {1}s", ts.Minutes.ToString("0"), ts.Seconds.ToString("0"));
		}
		else
		{
			returnVal = string.Format("{0}s", ts.Seconds.ToString("0"));
		}

		return returnVal;
	}

	#endregion	
	
	#region Privates

	/// <summary>
	/// Static initializers run before any static method of LocUtils, so this format exists by the
	/// first call; only the group separator differs from NumberFormatInfo's defaults.
	/// </summary>
	private static NumberFormatInfo mDigitFormat = new NumberFormatInfo { NumberGroupSeparator = " " };

	#endregion
}
