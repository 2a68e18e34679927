/*
 * Adapts an ad provider that serves both banners and interstitials to the AdWrapperBase, IBanner
 * and IInterstitial contracts, forwarding each call to the static GCInMobiBanner or
 * GCInMobiInterstitial class and keeping no state of its own. initialize gives both classes the
 * same callback handler, then initializes each one only when its app id key is present in the
 * dictionary. shutdown tears down the banner first and then the interstitial.
 */
using UnityEngine;
				
public class InMobiAdapter : AdWrapperBase, IBanner, IInterstitial
{			
	private const string KEY_APP_ID_BANNER = "AppIDBanner";
	private const string KEY_APP_ID_INTERSTITIAL = "AppIDInterstitial";
	

					
	//------------------------------------------------------------------------//
	// IInterstitial														  //
	//------------------------------------------------------------------------//	
	// Wrapper Implementation
	void IInterstitial.show(string placement_alias)
	{		
		// show and cache make the same request and differ only in the flag: false here, true when
		// caching.
		GCInMobiInterstitial.request_interstitial(false);
	}
	
	void IInterstitial.cache(string placement_alias)
	{
		GCInMobiInterstitial.request_interstitial(true);
	}
			
	void IInterstitial.unpaused()
	{
		GCInMobiInterstitial.unpaused();
	}
											
	//------------------------------------------------------------------------//
	// IBanner		  						  							  //
	//------------------------------------------------------------------------//	
	// Wrapper Implementation
	bool IBanner.enable(int refresh_frequency_in_sec, GCPluginUtilities.BANNER_POSITION position, string params_in)
	{			
		// In the editor no banner is created and false is returned.
		if(Application.isEditor)
		{
			return false;
		}
		
		GCInMobiBanner.create_banner(refresh_frequency_in_sec, position);
		return true;
	}
	
	void IBanner.disable()
	{		
		GCInMobiBanner.destroy_banner();
	}
	
	void IBanner.show()
	{		
		GCInMobiBanner.show_banner();
	}
	
	void IBanner.hide()
	{		
		GCInMobiBanner.hide_banner();
	}
	
	void IBanner.next()
	{					
		GCInMobiBanner.refresh_banner();
	}
	
	public override bool is_available() 
	{
		return true;
	}
	
	public override string get_identity() 
	{
		return "InMobi";
	}
	
	public override void initialize(System.Collections.Generic.Dictionary<string, string> id_dictionary, string callback_handler) 
	{
		GCInMobiInterstitial.set_callback_handler(callback_handler);
		GCInMobiBanner.set_callback_handler(callback_handler);
		// A missing key skips that format's init without an error, so an app can configure banners
		// only, interstitials only, or both.
		if(id_dictionary.ContainsKey(KEY_APP_ID_INTERSTITIAL))
		{			
			GCInMobiInterstitial.init(id_dictionary[KEY_APP_ID_INTERSTITIAL]);
		}				
		if(id_dictionary.ContainsKey(KEY_APP_ID_BANNER))
		{			
			GCInMobiBanner.init(id_dictionary[KEY_APP_ID_BANNER]);
		}			
	}
	
	/// <summary>
	/// Calls the explicit IBanner.disable through a cast, then stops and destroys the interstitial.
	/// </summary>
	public override void shutdown() 
	{			
		//banner
		((IBanner)this).disable();
									
		//interstitial
		GCInMobiInterstitial.stop();
		GCInMobiInterstitial.destroy();						
	}
	
	public override void enable_test_mode() 
	{		
		GCInMobiInterstitial.enable_test_mode();
		GCInMobiBanner.enable_test_mode();
	}

	public override void create_platform_banner(System.Collections.Hashtable value_table)
	{			
		GCInMobiBanner.create_platform_banner(value_table);		
	}
	
	public override void create_platform_interstitial(System.Collections.Hashtable value_table)
	{			
		GCInMobiInterstitial.create_platform_interstitial(value_table);		
	}

}  
