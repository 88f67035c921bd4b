/*
 * Enums for how a spreadsheet update treats existing terms and which asset type a term holds.
 */
using UnityEngine;

namespace I2.Loc
{
	#region Enums
	public enum eSpreadsheetUpdateMode
	{
		None=0, 
		Replace,
		Merge,
		AddNewTerms
	}

    public enum eTermType
    {
        Text,
        Font,
        Texture,
        AudioClip,
        GameObject,
        Sprite,
        Material,
        Object
	}
	#endregion
}
