/*
 * Byte-sized auto-translation flags and a struct bundling a term, its source text, language codes
 * and results.
 */
using UnityEngine;

namespace I2.Loc
{
	#region Delegates

    public enum TranslationFlag : byte
	{
		AutoTranslated_Normal = 1,
		AutoTranslated_Touch = 2,
		/// <summary>
		/// 255 sets all eight bits, so it includes both the 1 and 2 flags.
		/// </summary>
		AutoTranslated_All = 255
	}

	public struct TranslationRequest
	{
		public string		Term;
		public string		Text;
		public string		LanguageCode;
		public string[]		TargetLanguagesCode;
		public string[]		Results;
	}
    #endregion
}
