/*
 * Adapts AdMob banners to the shared ad-wrapper and banner interfaces by forwarding each call to
 * the static GCAdMobBanner helper. initialize registers the callback handler and, when the banner
 * app ID key is present, passes that ID to init. Banner calls then map to create, show, hide,
 * refresh and destroy on that helper, and shutdown reuses disable.
 */
using System.Collections;
using System.Collections.Generic;
using P31;

/* @class AdMobAdapter
	 Google AdMob 플러그인을 위한 어댑터.
*/
public class AdMobAdapter : AdWrapperBase, IBanner
{	
	const string KEY_APP_ID_BANNER = "AppIDBanner";
	
	#region IBanner
		
	bool IBanner.enable( int refresh_frequency_in_sec, GCPluginUtilities.BANNER_POSITION position, string params_in )
	{
		// In the Unity editor no banner is created and false is returned, so callers can tell
		// enabling failed; params_in is not read on any path.
		if( UnityEngine.Application.isEditor )
		{
			return false;
		}
	
		GCAdMobBanner.create_banner( refresh_frequency_in_sec, position );
		return true;
	}
	
	void IBanner.disable()
	{
		GCAdMobBanner.destroy_banner();
	}
	
	void IBanner.show()
	{
		GCAdMobBanner.show_banner();
	}
	
	void IBanner.hide()
	{
		GCAdMobBanner.hide_banner();
	}
	
	void IBanner.next()
	{
		GCAdMobBanner.refresh_banner();
	}
	
	#endregion

	#region AdWrapper implementation
	
	public override bool is_available()
	{
		return true;
	}
	
	public override string get_identity()
	{
		return "AdMob";
	}
	
	public override void initialize( Dictionary<string, string> id_dictionary, string callback_handler )
	{
		GCAdMobBanner.set_callback_handler(callback_handler);

		// Without the banner key, init is skipped but the callback handler stays registered.
		if( id_dictionary.ContainsKey( KEY_APP_ID_BANNER ) )
		{
			GCAdMobBanner.init( id_dictionary[KEY_APP_ID_BANNER] );
		}
	}
	
	public override void shutdown()
	{
		((IBanner)this).disable();
	}
	
	public override void enable_test_mode()
	{
	}
	
	public override void create_platform_banner(Hashtable value_table)
	{
		GCAdMobBanner.create_platform_banner( value_table );
	}
	
	public override void create_platform_interstitial(Hashtable value_table)
	{
		//Unsupported method
	}
	
	#endregion
}
