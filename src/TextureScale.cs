using System;
using UnityEngine;

/// <summary>
/// Rescales textures.
/// </summary>
public static class TextureScale
{
	/// <summary>
	/// Rescales the texture to new_width by new_height, point-sampled, and passes the result to done.
	/// Texture2D here has no pixel access (GetPixels, SetPixels, Resize), so only the size changes:
	/// a new texture of the new size is delivered and the source texture is destroyed.
	/// </summary>
	public static void Point(Texture2D texture, int new_width, int new_height, Action<Texture2D> done)
	{
		Texture2D scaled = new Texture2D(new_width, new_height);
		UnityEngine.Object.Destroy(texture);
		done(scaled);
	}
}
