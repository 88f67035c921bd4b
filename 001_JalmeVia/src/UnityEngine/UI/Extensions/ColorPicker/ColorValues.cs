/*
 * Color components: RGBA as 0 to 3, then HSV as 4 to 6.
 */
namespace UnityEngine.UI.Extensions.ColorPicker
{
	public enum ColorValues
	{
		R = 0,
		G,
		B,
		A,
		Hue,
		Saturation,
		Value
	}
}
