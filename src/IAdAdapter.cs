/*
 * Exposes one ad provider through the AdWrapperBase and IBanner contracts by forwarding each
 * banner call to the static GCiAdBanner class, keeping no state of its own. The expected order is
 * initialize, which registers the callback handler before init, then enable to create the banner,
 * then show, hide or next while it exists, and finally shutdown, which goes through the same
 * disable path.
 */
using UnityEngine;
				
public class IAdAdapter : AdWrapperBase, IBanner
{			
																													
	//------------------------------------------------------------------------//
	// IBanner		  													  //
	//------------------------------------------------------------------------//	
	// Wrapper Implementation
	bool IBanner.enable(int refresh_frequency_in_sec, GCPluginUtilities.BANNER_POSITION position, string params_in)
	{			
		// Inside the Unity editor no banner is created and false is returned, so callers can tell
		// that no banner exists.
		if(Application.isEditor)
		{
			return false;
		}
		
		GCiAdBanner.create_banner(refresh_frequency_in_sec, position);
		return true;
	}
	
	void IBanner.disable()
	{		
		GCiAdBanner.destroy_banner();
	}
	
	void IBanner.show()
	{		
		GCiAdBanner.show_banner();
	}
	
	void IBanner.hide()
	{		
		GCiAdBanner.hide_banner();
	}
	
	void IBanner.next()
	{					
		GCiAdBanner.refresh_banner();
	}
	
	public override bool is_available() 
	{
		return true;
	}
	
	public override string get_identity() 
	{
		return "iAd";
	}
	
	public override void initialize(System.Collections.Generic.Dictionary<string, string> id_dictionary, string callback_handler) 
	{
		GCiAdBanner.set_callback_handler(callback_handler);			
		GCiAdBanner.init();
	}
	
	public override void shutdown() 
	{			
		//banner
		((IBanner)this).disable();		
	}
	
	public override void enable_test_mode() 
	{								
	}

	public override void create_platform_banner(System.Collections.Hashtable value_table)
	{			
		GCiAdBanner.create_platform_banner(value_table);		
	}
	
	public override void create_platform_interstitial(System.Collections.Hashtable value_table)
	{
	}
}  
