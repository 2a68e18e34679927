// Stand-in for the maker's Java plugin com.dalratec.GCDeviceUtilities (not the plugin): the internal
// storage is persistentDataPath, the external storage its folder "external".
using System.IO;
using UnityEngine;

namespace com.dalratec
{
	[JavaClass("com.dalratec.GCDeviceUtilities")]
	internal static class GCDeviceUtilities
	{
		internal static string get_internal_storage_path()
		{
			return Application.persistentDataPath;
		}

		internal static string get_external_storage_path()
		{
			string path = Path.Combine(Application.persistentDataPath, "external");
			Directory.CreateDirectory(path);
			return path;
		}
	}
}
