using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Millennial adapter.
/// </summary>

#if GC_MILLENNIAL
public class MillennialAdapter : AdWrapperBase, IBanner,  IInterstitial
{
	// *** THESE EXACT STRINGS ARE REQUIRED TO MATCH THE KEYS ON THE CONFIG FILE ***
	private const string KEY_APP_ID_BANNER		= "AppIDBanner";
	private const string KEY_APP_ID_INTERSTITIAL= "AppIDInterstitial";

	void IInterstitial.show(string placement_alias)
	{
		GCMillennialInterstitial.request_interstitial(false);
	}

	void IInterstitial.cache(string placement_alias)
	{
		GCMillennialInterstitial.request_interstitial(true);
	}

	void IInterstitial.unpaused()
	{
		GCMillennialInterstitial.unpaused();
	}

	bool IBanner.enable(int refresh_frequency_in_sec, GCPluginUtilities.BANNER_POSITION position, string params_in)
	{
		if(Application.isEditor)
		{
			return false;
		}

		if(!NetworkStateManager.isConnected)
		{
			return false;
		}

		GCMillennialBanner.create_banner(refresh_frequency_in_sec, position);

		return true;
	}

	void IBanner.disable()
	{
		GCMillennialBanner.destroy_banner();
	}

	void IBanner.show()
	{
		GCMillennialBanner.show_banner();
	}

	void IBanner.hide()
	{
		GCMillennialBanner.hide_banner();
	}

	void IBanner.next()
	{
		GCMillennialBanner.refresh_banner();
	}

	public override bool is_available()
	{
	    return true;
	}

	public override string get_identity()
	{
	    return "Millennial";
	}

	public override void initialize(Dictionary<string, string> id_dictionary, string callback_handler)
	{
		Debug.Log("MillennialAdapter: IAdWrapper.initialize ()");

		GCMillennialInterstitial.set_callback_handler (callback_handler);
		GCMillennialBanner.set_callback_handler (callback_handler);

		if(id_dictionary.ContainsKey(KEY_APP_ID_INTERSTITIAL))
		{
			GCMillennialInterstitial.init(id_dictionary[KEY_APP_ID_INTERSTITIAL]);
		}

		if(id_dictionary.ContainsKey(KEY_APP_ID_BANNER))
		{
			GCMillennialBanner.init (id_dictionary[KEY_APP_ID_BANNER]);
		}
	}

	public override void shutdown()
	{
		((IBanner)this).disable ();
		GCMillennialInterstitial.stop();
		GCMillennialInterstitial.destroy();
	}

	public override void enable_test_mode ()
	{
	}

	public override void create_platform_banner (Hashtable value_table)
	{
		GCMillennialBanner.create_platform_banner (value_table);
	}

	public override void create_platform_interstitial (Hashtable value_table)
	{
		GCMillennialInterstitial.create_platform_interstitial (value_table);
	}
}
#endif
