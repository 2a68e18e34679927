/*
 * Template adapter whose members do nothing beyond reporting: is_available and enable return true
 * and get_identity returns SampleAdapter, so a banner request succeeds although nothing is shown.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SampleAdapter : AdWrapperBase, IBanner,  IInterstitial
{
	// ADD constants here for your important keys if you need them.

	// IInterstitial Methods
	void IInterstitial.show(string placement_alias)
	{
	}
	void IInterstitial.cache(string placement_alias)
	{
	}

	void IInterstitial.unpaused()
	{
	}

	// IBanner methods

	bool IBanner.enable(int refresh_frequency_in_sec, GCPluginUtilities.BANNER_POSITION position, string params_in)
	{
		// Returning true tells the caller a banner is enabled even though nothing is created here.
		return true;
	}

	void IBanner.disable()
	{
	}

	void IBanner.show()
	{
	}

	void IBanner.hide()
	{
	}

	void IBanner.next()
	{
	}

	// AdWrapperBase Methods

	public override bool is_available()
	{
	    return true;
	}

	public override string get_identity()
	{
	    return "SampleAdapter";
	}

	/// <summary>
	/// Empty, so the id_dictionary keys and callback_handler are ignored.
	/// </summary>
	public override void initialize(Dictionary<string, string> id_dictionary, string callback_handler)
	{
	}

	public override void shutdown()
	{
	}

	public override void enable_test_mode ()
	{
	}

	public override void create_platform_banner (Hashtable value_table)
	{
	}

	public override void create_platform_interstitial (Hashtable value_table)
	{
	}
}
