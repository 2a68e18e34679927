/// <summary>
/// The app's version and revision, shown on the settings screen as "V" + Version + "." + Revision.
/// </summary>
public class AppInfo
{
	private static readonly AppInfo s_instance = new AppInfo();

	public static AppInfo Instance { get { return s_instance; } }

	public int Version { get { return 1; } }
	public int Revision { get { return 0; } }
}
