/*
 * Shows the game's own banner ads from texture atlases and opens a store page when one is tapped.
 * enable picks a random enabled banner and starts two coroutines: one draws the current banner
 * every frame while shown, the other moves to the next enabled banner each period and sends
 * closedBanner to the callback object. show and hide register the class as an input layer so taps
 * on the banner are caught. initialize must run before enable, because enable places the rect
 * using the height initialize computes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InternalBanner : AdWrapperBase,  IBanner, IInputLayer
{
	private const string BANNER_ID = "INTERNAL_AD_BANNER";

	/// <summary>
	/// Each entry's m_texture_id indexes m_banner_atlas, while the slot inside that atlas comes
	/// from the banner's list position modulo NUM_BANNERS_PER_ATLAS.
	/// </summary>
	[SerializeField]
	private List<Banner> m_banner_list = new List<Banner>();	
	// Index into list, integers of custom banner IDs
	[SerializeField]
	private List<Texture> m_banner_atlas = new List<Texture>();
	
	private const float BANNER_HEIGHT = 80;
	private const float BANNER_WIDTH = 512;
	private const float ATLAS_HEIGHT = 256;

	private const float BANNER_SEPARATION = 5;
	private const int NUM_BANNERS_PER_ATLAS = 3;

	private float m_banner_display_time;

	private bool m_ads_enabled = false;
	private bool m_is_showing = false;

	private int   m_current_banner = 0;

	private float m_normalized_banner_height;

	private float m_normalized_true_height;
		

	private GameObject m_callback_object;
	Rect m_display_rect;
	Rect m_source_rect;

	// -------- EVENTS - Singleton Pattern --------- //

	public static event Action<AppType> OnTouchedBannerEvent
	{
		add { on_touched_banner_event += value; }
		remove { on_touched_banner_event -= value;}
	}
	private static event Action<AppType> on_touched_banner_event;

	// --------------------------------------------- //

	public static void 	add_touched_banner_listener(Action<AppType> listener)
	{
		InternalBanner.on_touched_banner_event += listener;
	}

	[Serializable]
	public class Banner
	{
		public Banner(string name, int texture_id, AppType type, bool enabled)
		{
			m_name = name;
			m_is_enabled = enabled;
			m_texture_id = texture_id;
			m_url_type = type;
		}
		
		public string m_name;
		public int m_texture_id;
		public bool m_is_enabled;
		public AppType m_url_type;
	}
	
	//IBanner methods
	bool IBanner.enable (int refresh_frequency_in_sec, GCPluginUtilities.BANNER_POSITION position, string params_in)
	{
		// HasInternet and NoInternet gate on connectivity; any other params_in skips the check.
		if(params_in == "HasInternet")
		{
			if(!NetworkStateManager.isConnected)
			{
				return false;
			}
		}
		else if(params_in == "NoInternet")
		{
			if(NetworkStateManager.isConnected)
			{
				return false;
			}
		}
		
		m_banner_display_time = refresh_frequency_in_sec;
		
		// Already running: only the display time changes, and the coroutines are not started
		// twice.
		if(m_ads_enabled)
		{
			return true;
		}

		// With no enabled banner the wrapping searches here and in next and update_banner would
		// never end, so refuse.
		if(m_banner_list.Find(x=>x.m_is_enabled)==null)
		{
			return false;
		}

		m_ads_enabled = true;

		System.Random rng = new System.Random();
		m_current_banner = rng.Next(0, m_banner_list.Count);
		
		// Walk forward with wrap-around to the first enabled banner; e.g. with 4 banners, start 3
		// and only index 1 enabled, it visits 3, 0, 1.
		while(!m_banner_list[m_current_banner].m_is_enabled)
		{
			m_current_banner = (m_current_banner + 1) % m_banner_list.Count;
		}
		
		// GL.LoadPixelMatrix puts y = 0 at the screen bottom, so TOP puts the rect's lower edge
		// one banner height below the top.
		if(position == GCPluginUtilities.BANNER_POSITION.TOP)
		{
			m_display_rect.y = Screen.height - m_display_rect.height;
		}
		else
		{
			m_display_rect.y = 0;
		}

		CoroutineManager.Instance.start_coroutine(this, "internal_banner_display_coroutine", display_banner());
		CoroutineManager.Instance.start_coroutine(this, "internal_banner_update_coroutine", update_banner());

		return true;
	}
	
	void IBanner.disable()
	{
		if(!m_ads_enabled)
		{
			return;
		}
		
		m_ads_enabled = false;

		if(m_is_showing)
		{
			m_is_showing = false;
			InputManager.remove_input_layer(this); 
		}
		
		CoroutineManager.Instance.stop_coroutine(this, "internal_banner_display_coroutine");
		CoroutineManager.Instance.stop_coroutine(this, "internal_banner_update_coroutine");		
	}
	
	void IBanner.show()
	{
		if(!m_is_showing)
		{
			m_is_showing = true;
			InputManager.add_input_layer(this);
		}
	}
	
	void IBanner.hide()
	{
		if(m_is_showing)
		{
			m_is_showing = false;
			InputManager.remove_input_layer(this);
		}
	}
	
	void IBanner.next()
	{
		if(m_banner_list.Find(x=>x.m_is_enabled)!=null)
		{
			do
			{
				m_current_banner = (m_current_banner + 1) % m_banner_list.Count;
			} while(!m_banner_list[m_current_banner].m_is_enabled);
		}
	}
		
	/// <summary>
	/// Returning true passes the touch to lower layers and false consumes it; only the first touch
	/// counts, and only when it ends inside the banner rect.
	/// </summary>
	bool IInputLayer.should_continue_processing(List<TouchResult> touches)
	{
		if(touches.Count < 1)
		{
			return true;
		}

		if(!m_display_rect.Contains(touches[0].ScreenTouchPosition))
		{
			return true;
		}

		if(touches[0].Phase != TouchPhase.Ended)
		{
			return true;
		}

		AppType app_type = m_banner_list[m_current_banner].m_url_type;

		if (on_touched_banner_event != null) 
		{
			on_touched_banner_event (app_type);
		}

		Metrics.track_event(new MetricEventData(app_type.ToString(), "Ads", "InternalBannerClicked"));
		
		// The event and metric fire even offline; the tap is still consumed but no store page
		// opens.
		if(!NetworkStateManager.isConnected)
		{
			return false;
		}
		
		string app_url = URLData.Instance.get_url_by_app_type(app_type);
			
		if(!string.IsNullOrEmpty(app_url))
		{
			SessionManager.set_start_new_session_on_resume(false);
			UtilityToolsAndroid.openMarket(app_url, Platforms.IsAmazon);
		}
		return false;
	}

	//AdWrapperBase methods
	public override bool is_available()
	{
		return true;
	}
		
	public override string get_identity()
	{
		return "InternalBanner";
	}
	
	public override void initialize(Dictionary<string, string> id_dictionary, string callback_handler)
	{
		m_normalized_banner_height = BANNER_HEIGHT/(NUM_BANNERS_PER_ATLAS*(BANNER_HEIGHT+BANNER_SEPARATION));

		m_normalized_true_height = (BANNER_HEIGHT+BANNER_SEPARATION)/(NUM_BANNERS_PER_ATLAS*(BANNER_HEIGHT+BANNER_SEPARATION));
		
		// The rect spans the full screen width at the 512:80 aspect, e.g. 1080 wide gives 168.75
		// tall; its y is set in enable.
		m_display_rect.width = Screen.width;
		m_display_rect.height = (BANNER_HEIGHT/BANNER_WIDTH)*Screen.width;
		m_display_rect.x = 0;
		
		m_source_rect = new Rect();
		m_source_rect.width = 1;
		// Negative height flips the sampled region, so y marks a slot's upper edge: 80/255 ≈ 0.314
		// per banner and 85/255 = 1/3 per slot, so banner 4 gives y = 1/3 * (4 % 3) + 0.314 ≈
		// 0.647, sampling 0.333 to 0.647.
		m_source_rect.height = -m_normalized_banner_height;
		m_source_rect.x = 0;
				
		m_callback_object = GameObject.Find(callback_handler);
	}

	public override void shutdown()
	{
		((IBanner)this).disable ();
		m_banner_list.Clear ();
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
	
	/// <summary>
	/// Draws over the finished frame while showing and at least one atlas is loaded; ends once ads
	/// are disabled.
	/// </summary>
	public IEnumerator display_banner()
	{
		while(m_ads_enabled)
		{
			if(m_is_showing && m_banner_atlas.Count>0)
			{
				GL.PushMatrix();
				GL.LoadPixelMatrix();
				
				m_source_rect.y = m_normalized_true_height*((m_current_banner)%(NUM_BANNERS_PER_ATLAS)) + m_normalized_banner_height;
					
				Graphics.DrawTexture(m_display_rect, m_banner_atlas[m_banner_list[m_current_banner].m_texture_id], m_source_rect, 0, 0, 0, 0);
					
				GL.PopMatrix();
			}
			
			yield return new WaitForEndOfFrame();
		}
	}
	
	public IEnumerator update_banner()
	{
		while(m_ads_enabled)
		{
			yield return new WaitForSeconds(m_banner_display_time);
			
			// Ads may have been disabled during the wait, so skip the advance and callback then.
			if(m_ads_enabled)
			{
			
				if(m_banner_list.Find(x=>x.m_is_enabled)!=null)
				{
					do
					{
						m_current_banner = (m_current_banner + 1) % m_banner_list.Count;
					} while(!m_banner_list[m_current_banner].m_is_enabled);
				}

				if(m_callback_object != null)
				{
					string param = "InternalBanner:";
					m_callback_object.SendMessage("closedBanner", param, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}
}
