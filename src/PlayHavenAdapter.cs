using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// PlayHaven adapter.
///
/// Keys:
///
/// 1) TOKEN: AppTokenInterstitial
/// 2) SECRET: AppSecretInterstitial
///
/// </summary>

#if GC_PLAY_HAVEN
public class PlayHavenAdapter : AdWrapperBase, IInterstitial
{
	// *** THESE EXACT STRINGS ARE REQUIRED TO MATCH THE KEYS ON THE CONFIG FILE ***
	private const string KEY_SECRET				= "AppSecretInterstitial";
	private const string KEY_TOKEN				= "AppTokenInterstitial";

	void IInterstitial.show(string placement_alias)
	{
		GCPlayHavenInterstitial.request_interstitial(placement_alias, false);
	}

	void IInterstitial.cache(string placement_alias)
	{
		GCPlayHavenInterstitial.request_interstitial(placement_alias, true);
	}

	void IInterstitial.unpaused()
	{
		GCPlayHavenInterstitial.unpaused();
	}

	public override bool is_available()
	{
	    return true;
	}

	public override string get_identity()
	{
	    return "PlayHaven";
	}

	public override void initialize(Dictionary<string, string> id_dictionary, string callback_handler)
	{
		GCPlayHavenInterstitial.set_callback_handler (callback_handler);

		if(id_dictionary.ContainsKey(KEY_SECRET) && id_dictionary.ContainsKey(KEY_TOKEN))
		{
			GCPlayHavenInterstitial.init(id_dictionary[KEY_SECRET], id_dictionary[KEY_TOKEN]);
		}
	}

	public override void shutdown()
	{
		GCPlayHavenInterstitial.stop();
		GCPlayHavenInterstitial.destroy();
	}

	public override void enable_test_mode ()
	{
	}

	public override void create_platform_banner (Hashtable value_table)
	{
	}

	public override void create_platform_interstitial (Hashtable value_table)
	{
		GCPlayHavenInterstitial.create_platform_interstitial(value_table);
	}
}
#endif
