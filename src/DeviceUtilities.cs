/*
 * Reads the device's internal and external storage paths by calling static Java methods through
 * Unity's Android bridge. Each read opens and releases its own class handle, so nothing is cached
 * between reads.
 */
using UnityEngine;

/// <summary>
/// The device's storage folders, from the Java plugin com.dalratec.GCDeviceUtilities.
/// </summary>
public class DeviceUtilities
{
	private const string JAVA_CLASS = "com.dalratec.GCDeviceUtilities";

	public static string internal_storage_path
	{
		get
		{
			using (AndroidJavaClass plugin = new AndroidJavaClass(JAVA_CLASS))
			{
				return plugin.CallStatic<string>("get_internal_storage_path");
			}
		}
	}

	public static string external_storage_path
	{
		get
		{
			using (AndroidJavaClass plugin = new AndroidJavaClass(JAVA_CLASS))
			{
				return plugin.CallStatic<string>("get_external_storage_path");
			}
		}
	}
}
