/// <summary>
/// The device families the code tells apart. Callers spell Android three ways; the three are one
/// value.
/// </summary>
public enum Platform
{
	Android,
	android = Android,
	ANDROID = Android,
	ios,
	ipad,
	bb10_tablet,
	Nook,
	Desktop
}
