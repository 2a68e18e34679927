/*
 * Adapts an ad provider that serves banners and interstitials to the AdWrapperBase, IBanner and
 * IInterstitial contracts, forwarding each call to the static GCMoPubBanner or GCMoPubInterstitial
 * class without keeping any state. initialize gives both classes one callback handler and
 * initializes each format only if its app id key is present. Enabling a banner also needs a
 * network connection, and shutdown destroys the banner before stopping and destroying the
 * interstitial.
 */
using UnityEngine;
				
public class MoPubAdapter : AdWrapperBase, IBanner, IInterstitial
{			
	private const string KEY_APP_ID_BANNER = "AppIDBanner";
	private const string KEY_APP_ID_INTERSTITIAL = "AppIDInterstitial";
	

					
	//------------------------------------------------------------------------//
	// IInterstitial														  //
	//------------------------------------------------------------------------//	
	// Wrapper Implementation
	void IInterstitial.show(string placement_alias)
	{		
		// Makes the same request call as cache but with the flag set to false, and the placement
		// alias is not passed on.
		GCMoPubInterstitial.request_interstitial(false);
	}
	
	void IInterstitial.cache(string placement_alias)
	{
		GCMoPubInterstitial.request_interstitial(true);
	}
			
	void IInterstitial.unpaused()
	{
		GCMoPubInterstitial.unpaused();
	}

											
	//------------------------------------------------------------------------//
	// IBanner		  						  							  //
	//------------------------------------------------------------------------//	
	// Wrapper Implementation
	bool IBanner.enable(int refresh_frequency_in_sec, GCPluginUtilities.BANNER_POSITION position, string params_in)
	{			
		if(Application.isEditor)
		{
			return false;
		}
		
		// Besides the editor check, enable also returns false without creating a banner while
		// NetworkStateManager reports no connection, so a later call made once connected can
		// succeed.
		if(!NetworkStateManager.isConnected)
		{
			return false;
		}

		GCMoPubBanner.create_banner(refresh_frequency_in_sec, position);
		return true;
	}
	
	void IBanner.disable()
	{		
		GCMoPubBanner.destroy_banner();
	}
	
	void IBanner.show()
	{		
		GCMoPubBanner.show_banner();
	}
	
	void IBanner.hide()
	{		
		GCMoPubBanner.hide_banner();
	}
	
	void IBanner.next()
	{					
		GCMoPubBanner.refresh_banner();
	}
	
	public override bool is_available() 
	{
		return true;
	}
	
	public override string get_identity() 
	{
		return "MoPub";
	}
	
	public override void initialize(System.Collections.Generic.Dictionary<string, string> id_dictionary, string callback_handler) 
	{
		GCMoPubInterstitial.set_callback_handler(callback_handler);
		GCMoPubBanner.set_callback_handler(callback_handler);
		if(id_dictionary.ContainsKey(KEY_APP_ID_INTERSTITIAL))
		{			
			GCMoPubInterstitial.init(id_dictionary[KEY_APP_ID_INTERSTITIAL]);
		}				
		if(id_dictionary.ContainsKey(KEY_APP_ID_BANNER))
		{			
			GCMoPubBanner.init(id_dictionary[KEY_APP_ID_BANNER]);
		}				
	}
	
	public override void shutdown() 
	{			
		//banner
		((IBanner)this).disable();
									
		//interstitial
		GCMoPubInterstitial.stop();
		GCMoPubInterstitial.destroy();				
	}
	
	public override void enable_test_mode() 
	{						
		
	}

	public override void create_platform_banner(System.Collections.Hashtable value_table)
	{						
	}
	
	public override void create_platform_interstitial(System.Collections.Hashtable value_table)
	{
	}
}  
