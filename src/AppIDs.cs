using System;
using System.Collections;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The app's ids with the stores and services, read from the settings file Resources/AppIDs: a
/// JSON object with one text value per ValidAppIDs name, such as { "GCNET_MIN_ID": "1042" }.
/// </summary>
public static class AppIDs
{
	private const string APP_IDS_RESOURCE_PATH = "AppIDs";

	private static Hashtable s_ids = null;

	public static string FacebookID { get { return get_string_id(ValidAppIDs.FacebookID); } }
	public static string TwitterConsumerKey { get { return get_string_id(ValidAppIDs.TwitterConsumerKey); } }
	public static string TwitterConsumerSecret { get { return get_string_id(ValidAppIDs.TwitterConsumerSecret); } }
	public static string TapjoyID { get { return get_string_id(ValidAppIDs.TapjoyID); } }
	public static string TapjoySecretKey { get { return get_string_id(ValidAppIDs.TapjoySecretKey); } }

	/// <summary>
	/// The id's text from the settings file, or an empty string when the file does not list it.
	/// The file is read on the first call.
	/// </summary>
	public static string get_string_id(ValidAppIDs id)
	{
		if (s_ids == null)
		{
			TextAsset settings = Resources.Load(APP_IDS_RESOURCE_PATH, typeof(TextAsset)) as TextAsset;
			s_ids = JSONUtility.decode_json(settings.text) as Hashtable;
		}

		return Convert.ToString(s_ids[id.ToString()], CultureInfo.InvariantCulture);
	}
}
