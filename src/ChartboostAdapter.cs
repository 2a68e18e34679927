/*
 * Adapts Chartboost interstitials to the shared ad-wrapper and interstitial interfaces by
 * forwarding calls to the static GCChartboostInterstitial helper. initialize registers the
 * callback handler first and calls init only when both the app ID and app signature keys exist.
 * show and cache differ only in the flag passed to request_interstitial, and neither forwards the
 * placement alias. shutdown calls stop before destroy.
 */
using System.Collections;
using System.Collections.Generic;
using P31;
using System.Collections;

/* @class ChartboostAdapter
	 Chartboost 플러그인을 위한 어댑터.
*/
public class ChartboostAdapter : AdWrapperBase, IInterstitial
{
	const string KEY_APP_ID_INTERSTITIAL  = "AppIDInterstitial";
	const string KEY_APP_SIG_INTERSTITIAL = "AppSigInterstitial";
		
	#region IInterstitial implementation	

	void IInterstitial.show(string placement_alias)
	{
		GCChartboostInterstitial.request_interstitial(false);
	}
	
	void IInterstitial.cache(string placement_alias)
	{
		GCChartboostInterstitial.request_interstitial(true);
	}
	
	void IInterstitial.unpaused()
	{
		GCChartboostInterstitial.unpaused();
	}
	
	#endregion
	
	#region AdWrapper implementation
	
	public override bool is_available()
	{
		return true;
	}
	
	public override string get_identity()
	{
		return "Chartboost";
	}
	
	public override void initialize( Dictionary<string, string> id_dictionary, string callback_handler )
	{
		GCChartboostInterstitial.set_callback_handler(callback_handler);
		
		// Both keys are required; if either is missing, init is skipped and only the callback
		// handler is set.
		if( id_dictionary.ContainsKey( KEY_APP_ID_INTERSTITIAL ) && id_dictionary.ContainsKey( KEY_APP_SIG_INTERSTITIAL ) )
		{
			GCChartboostInterstitial.init( id_dictionary[KEY_APP_ID_INTERSTITIAL], id_dictionary[KEY_APP_SIG_INTERSTITIAL] );
		}
	}
	
	public override void shutdown()
	{
		GCChartboostInterstitial.stop();
		GCChartboostInterstitial.destroy();
	}
	
	public override void enable_test_mode()
	{
	}
	
	public override void create_platform_banner(Hashtable value_table)
	{
		//Unsupported method
	}
	
	public override void create_platform_interstitial(Hashtable value_table)
	{
		GCChartboostInterstitial.create_platform_interstitial( value_table );
	}
	
	#endregion
}
