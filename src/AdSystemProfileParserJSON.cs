using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// Reads an ad profile (Resources/AdProfiles/&lt;name&gt;.txt). Lines whose first non-blank characters
/// are "//" are comments. The rest is one JSON object:
///
///   "sdks": the networks the profile uses, by identity, each with its ids (AppIDBanner,
///           AppIDInterstitial, AppSigInterstitial, AppSecretInterstitial, AppTokenInterstitial,
///           AppID, ...). A network with no ids, such as InternalBanner, is listed with {}.
///           Only the networks listed here are initialized and asked for ads.
///   "banners", "interstitials": the mediations by placement alias ("default", "GameStart",
///           "GameExit_A", "FlurryVideo", "games_exit", ...), each a list of providers in the
///           order they are tried:
///           { "provider": identity, "placement": id passed to the network (default ""),
///             "refresh": banner refresh seconds (default 30), "params": banner parameter (default "") }
///
/// Example:
///   // Moviez on Google Play
///   { "sdks": { "AdMob": { "AppIDBanner": "ca-app-pub-0000/0000" }, "InternalBanner": {},
///               "Chartboost": { "AppIDInterstitial": "cb-id", "AppSigInterstitial": "cb-sig" } },
///     "banners": { "default": [ { "provider": "AdMob", "refresh": 30 },
///                               { "provider": "InternalBanner", "refresh": 15, "params": "NoInternet" } ] },
///     "interstitials": { "GameStart": [ { "provider": "Chartboost", "placement": "GameStart" } ] } }
///
/// A section that is missing is empty. Text that is not such an object gives an empty profile.
/// </summary>
public class AdSystemProfileParserJSON
{
	private const int DEFAULT_REFRESH_SECONDS = 30;

	public static AdSystemProfile parse(string json_profile)
	{
		Hashtable profile = JSONUtility.decode_json(strip_comment_lines(json_profile)) as Hashtable;
		if (profile == null)
		{
			profile = new Hashtable();
		}

		Dictionary<string, Dictionary<string, string>> sdk_ids = new Dictionary<string, Dictionary<string, string>>();
		Hashtable sdks = profile["sdks"] as Hashtable;
		if (sdks != null)
		{
			foreach (DictionaryEntry sdk in sdks)
			{
				Dictionary<string, string> ids = new Dictionary<string, string>();
				Hashtable ids_table = sdk.Value as Hashtable;
				if (ids_table != null)
				{
					foreach (DictionaryEntry id in ids_table)
					{
						ids[(string)id.Key] = Convert.ToString(id.Value);
					}
				}
				sdk_ids[(string)sdk.Key] = ids;
			}
		}

		return new AdSystemProfile(sdk_ids, parse_mediations(profile["banners"] as Hashtable), parse_mediations(profile["interstitials"] as Hashtable));
	}

	private static Dictionary<string, AdMediation> parse_mediations(Hashtable mediations_table)
	{
		Dictionary<string, AdMediation> mediations = new Dictionary<string, AdMediation>();
		if (mediations_table == null)
		{
			return mediations;
		}

		foreach (DictionaryEntry mediation in mediations_table)
		{
			List<AdProvider> providers = new List<AdProvider>();
			ArrayList providers_list = mediation.Value as ArrayList;
			if (providers_list != null)
			{
				foreach (object item in providers_list)
				{
					Hashtable provider = item as Hashtable;
					if (provider == null)
					{
						continue;
					}
					providers.Add(new AdProvider(
						get_string(provider, "provider"),
						get_string(provider, "placement"),
						provider.ContainsKey("refresh") ? Convert.ToInt32(provider["refresh"]) : DEFAULT_REFRESH_SECONDS,
						get_string(provider, "params")));
				}
			}
			string alias = (string)mediation.Key;
			mediations[alias] = new AdMediation(alias, providers);
		}
		return mediations;
	}

	private static string get_string(Hashtable table, string key)
	{
		return table[key] == null ? string.Empty : Convert.ToString(table[key]);
	}

	private static string strip_comment_lines(string input_string)
	{
		StringBuilder sb = new StringBuilder();
		string line;
		using (StringReader sr = new StringReader(input_string))
		{
			while ((line = sr.ReadLine()) != null)
			{
				if (!line.TrimStart().StartsWith("//"))
				{
					sb.AppendLine(line);
				}
			}
		}
		return sb.ToString();
	}
}
