/*
 * Tags a translation by input kind and plural form, where 0 means Any.
 */
using UnityEngine;

namespace I2.Loc
{
	#region Enums
	public enum eTransTag_Input
	{
		Any = 0,
		PC = 1,
		Touch = 2,
	}


	public enum eTransTag_Plural
	{
		Any = 0,
		Zero = 1,
		One = 2,
		Many = 3,
	}
	#endregion
}
