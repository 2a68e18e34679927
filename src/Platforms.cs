/// <summary>
/// The platform this build is for: Android, from the Google Play store (not Amazon, not iOS).
/// </summary>
public static class Platforms
{
	public static Platform platform
	{
		get { return Platform.Android; }
	}

	public static bool IsAmazon
	{
		get { return false; }
	}

	public static bool IsiOS
	{
		get { return false; }
	}
}
