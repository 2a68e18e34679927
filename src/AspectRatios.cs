using System;
using UnityEngine;

/// <summary>
/// The screen shapes the layout tells apart, named after the iPhone sizes 960x640 and 1136x640 and
/// the 3:4 tablet shape. R_3_BY_4_BIS and x3_4 are the same 3:4 shape under the names callers use.
/// </summary>
public enum MPTKAspectRatio
{
	R960_640,
	R1136_640,
	R_3_BY_4,
	R_3_BY_4_BIS = R_3_BY_4,
	x3_4 = R_3_BY_4,
}

public static class AspectRatios
{
	private static readonly MPTKAspectRatio[] s_aspect_ratios = { MPTKAspectRatio.R960_640, MPTKAspectRatio.R1136_640, MPTKAspectRatio.R_3_BY_4 };
	private static readonly float[] s_long_side_over_short_side = { 960.0f / 640.0f, 1136.0f / 640.0f, 4.0f / 3.0f };

	/// <summary>
	/// The shape nearest to the screen's long side over its short side, in either orientation. For
	/// example 640x1136 is R1136_640, 1080x1920 (1.78) is R1136_640 too, and 800x1280 (1.6) is
	/// R960_640.
	/// </summary>
	public static MPTKAspectRatio GetAspectRatio()
	{
		float ratio = (float)Math.Max(Screen.width, Screen.height) / Math.Min(Screen.width, Screen.height);
		int nearest = 0;
		for (int i = 1; i < s_aspect_ratios.Length; i++)
		{
			if (Math.Abs(ratio - s_long_side_over_short_side[i]) < Math.Abs(ratio - s_long_side_over_short_side[nearest]))
			{
				nearest = i;
			}
		}
		return s_aspect_ratios[nearest];
	}
}
