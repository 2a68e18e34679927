using System.Collections.Generic;

/// <summary>
/// Store page and package name of each of the maker's apps. An app not in the table, and None, give
/// the empty string.
/// </summary>
public class URLData
{
	private const string STORE_URL = "http://store.example/apps/";

	private static URLData s_instance;

	private readonly Dictionary<AppType, string> m_packages = new Dictionary<AppType, string>
	{
		{ AppType.CoinDozer, "com.example.coindozer" },
	};

	public static URLData Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = new URLData();
			}
			return s_instance;
		}
	}

	/// <summary>
	/// The app's store page: STORE_URL followed by its package name.
	/// </summary>
	public string get_url_by_app_type(AppType app_type)
	{
		string package = get_package_by_app_type(app_type);
		return package == string.Empty ? string.Empty : STORE_URL + package;
	}

	public string get_package_by_app_type(AppType app_type)
	{
		string package;
		return m_packages.TryGetValue(app_type, out package) ? package : string.Empty;
	}
}
