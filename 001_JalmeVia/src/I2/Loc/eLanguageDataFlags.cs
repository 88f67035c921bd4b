/*
 * Language data flag enum with a single bit value, DISABLED = 1.
 */
using UnityEngine;

namespace I2.Loc
{
	#region Enums

    public enum eLanguageDataFlags
    {
        DISABLED	    = 1
    }
	#endregion
}
