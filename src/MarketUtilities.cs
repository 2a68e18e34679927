using UnityEngine;

/// <summary>
/// Other applications on the device, through the Java plugin com.dalratec.GCMarketUtilities.
/// </summary>
public class MarketUtilities
{
	private const string JAVA_CLASS = "com.dalratec.GCMarketUtilities";

	public static bool is_application_installed(string package_name)
	{
		using (AndroidJavaClass plugin = new AndroidJavaClass(JAVA_CLASS))
		{
			return plugin.CallStatic<bool>("is_application_installed", package_name);
		}
	}

	/// <summary>
	/// Hands the plugin the package name to start and the store address the caller has for it.
	/// </summary>
	public static void launch_application(string package_name, string url)
	{
		using (AndroidJavaClass plugin = new AndroidJavaClass(JAVA_CLASS))
		{
			plugin.CallStatic("launch_application", package_name, url);
		}
	}
}
