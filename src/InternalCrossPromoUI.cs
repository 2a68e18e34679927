/*
 * Decides which cross-promotion to show, tracks the player's progress through it, and toggles the
 * promo buttons to match. The first instance to wake becomes the shared instance: it asks for
 * promotion data and asks again on each app resume. populate_promotion_info_from_json rebuilds
 * m_promotion_info and requests one texture per entry; texture_received counts the downloads back
 * down and calls refresh after the last one. refresh loads saved progress from PlayerPrefs, puts
 * the current texture on the buttons and recomputes PromoActive, whose setter switches layouts and
 * raises s_cross_promo_state_changed. The static accessors all read the entry at
 * m_current_active_promo on that instance.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class InternalCrossPromoUI : MonoBehaviour
{
	/// <summary>
	/// Subclasses append this to a directory URL to form the promotion data request.
	/// </summary>
	public const string DOWNLOAD_URL_FILENAME = "cross_promo.json";

	[SerializeField] private GameObject m_promo_layout = null;
	[SerializeField] private GameObject m_default_layout = null;
	[SerializeField] private GameObject m_3by4_promo_button = null;
	[SerializeField] private UITexture[] m_button_textures = null;
	/// <summary>
	/// Starts as the inspector defaults and is replaced by server data; an m_current_active_promo
	/// equal to Length means no promotion is left.
	/// </summary>
	[SerializeField] private GamePromotionInfo[] m_promotion_info = null;

	protected PopupBase m_popup_object;
	protected DateTime m_time_to_start_next_promo = DateTime.Now;
	protected bool m_case_study_active = false;
	protected static bool s_promo_active = false;
	protected int m_current_active_promo = 0;
	protected int m_current_promo_status = 0;
	/// <summary>
	/// Each finished game name is followed by '-', e.g. "A-B-", and find_current_promo matches
	/// entries with Contains on name plus '-'.
	/// </summary>
	protected string m_completed_promotions = string.Empty;
	/// <summary>
	/// Hours to wait after a completion before a finished status resets; int.TryParse sets it to 0
	/// when the server value does not parse.
	/// </summary>
	protected int m_promotion_delay_time = 24;
	/// <summary>
	/// Goes up once per texture request and down once per non-null callback; update_promo_active
	/// requires it to be zero or less.
	/// </summary>
	protected int m_textures_being_retrieved = 0;

	/// <summary>
	/// PlayerPrefs keys shared by the base save and load and the subclass overrides.
	/// </summary>
	public static string PROMO_STATUS = "InternalCrossPromo::Status";
	public static string ACTIVE_PROMO = "InternalCrossPromo::ActivePromotion";
	public static string COMPLETED_PROMOS = "InternalCrossPromo::CompletedPromos";
	public static string NEXT_PROMO_TIME = "InternalCrossPromo::StartTime";

	private static InternalCrossPromoUI s_instance;
	public static event Action s_cross_promo_state_changed;

	public static bool PromoActive
	{
		get{ return s_promo_active; }
		// The setter runs its side effects on every assignment, even when the value is unchanged,
		// so listeners may be notified repeatedly.
		set 
		{ 
			s_promo_active = value;
			if(s_instance)
			{
				s_instance.activate_button(s_promo_active);
			}

			if(s_cross_promo_state_changed != null)
			{
				s_cross_promo_state_changed();
			}
		}
	}
	
	/// <summary>
	/// Reads the shared instance, not this object, and gives 0 when the index has run past the
	/// array.
	/// </summary>
	public int RewardAmount
	{
		get
		{
			if(s_instance != null && s_instance.m_current_active_promo < s_instance.m_promotion_info.Length)
			{
				return s_instance.m_promotion_info[s_instance.m_current_active_promo].m_reward;
			}

			return 0;
		}
	}
	
	public static InternalCrossPromoUI Instance
	{
		get{ return s_instance; }
	}
	
	public static int PromoStatus
	{
		get
		{
			if(s_instance != null)
			{
				return s_instance.m_current_promo_status;
			}

			return 0;
		}
		set
		{
			if(s_instance != null)
			{
				s_instance.m_current_promo_status = value;
			}
		}
	}

	public static Texture CurrentPromoButtonIcon
	{
		get
		{
			if(s_instance != null && s_instance.m_current_active_promo < s_instance.m_promotion_info.Length)
			{
				return s_instance.m_promotion_info[s_instance.m_current_active_promo].m_texture;
			}

			return null;
		}
	}

	public static string CurrentPromoGameName
	{
		get
		{
			if(s_instance != null && s_instance.m_current_active_promo < s_instance.m_promotion_info.Length)
			{
				return s_instance.m_promotion_info[s_instance.m_current_active_promo].m_game_name;
			}

			return string.Empty;
		}
	}
	
	public virtual void get_promotion_info_from_server()
	{

	}

	/// <summary>
	/// Entries built from server JSON have AppType.None, so is_app_installed uses the Android URL
	/// as the package name for them.
	/// </summary>
	public static AppType get_promotional_app()
	{
		if(s_instance != null)
		{
			return s_instance.m_promotion_info[s_instance.m_current_active_promo].m_promotional_app;
		}

		return AppType.None;
	}

	public static string get_promotional_app_android_url()
	{
		if(s_instance != null)
		{
			return s_instance.m_promotion_info[s_instance.m_current_active_promo].m_promotional_app_android_url;
		}
		
		return string.Empty;
	}

	public static string get_promotional_app_ios_external_url()
	{
		if(s_instance != null)
		{
			return s_instance.m_promotion_info[s_instance.m_current_active_promo].m_promotional_app_ios_external_url;
		}
		
		return string.Empty;
	}

	public static string get_promotional_app_ios_internal_url()
	{
		if(s_instance != null)
		{
			return s_instance.m_promotion_info[s_instance.m_current_active_promo].m_promotional_app_ios_internal_url;
		}
		
		return string.Empty;
	}

	public static bool current_promo_affects_platform()
	{
		string current_platform = string.Empty;

		// The platform string is fixed, so only entries whose list contains "googleplay" count as
		// affecting this build; entries with no AffectedPlatforms keep the default three-platform
		// list.
		current_platform = "googleplay";

		for(int i = 0; i < s_instance.m_promotion_info[s_instance.m_current_active_promo].m_affected_platforms.Length; ++i)
		{
			if(s_instance.m_promotion_info[s_instance.m_current_active_promo].m_affected_platforms[i] == current_platform)
			{
				return true;
			}
		}

		Debug.LogWarning("Current Platform not found for " + s_instance.m_promotion_info[s_instance.m_current_active_promo].m_promotional_app.ToString() + " promotion.");

		return false;
	}

	private void Awake()
	{
		// A later instance does not replace the shared one and does not subscribe to resume
		// events.
		if(s_instance == null)
		{
			s_instance = this;
			get_promotion_info_from_server();
			SessionManager.OnApplicationResumeEvent += on_resume_listener;
		}
	}

	public static void init()
	{
		refresh();
	}

	public virtual void populate_promotion_info_from_json(string json_response)
	{
		Debug.Log("InternalCrossPromoUI.populate_promotion_info_from_json: Response Received.");

		// The data must have exactly one top-level key, but only the "Timers" list is read, so a
		// single key with another name ends in the null check below.
		Hashtable root = JSONParser.from_string(json_response);

		if(root == null)
		{
			Debug.LogError("InternalCrossPromoUI.populate_promotion_info_from_json: Failed to parse JSON! No root node found. Exiting Function.");
			return;
		}

		if(root.Count != 1)
		{
			Debug.LogError("InternalCrossPromoUI.populate_promotion_info_from_json: JSON has multiple top-level keys!");
			return;
		}

		IEnumerator keys = root.Keys.GetEnumerator();
		
		if(keys.MoveNext() == false)
		{
			Debug.LogError("InternalCrossPromoUI.populate_promotion_info_from_json: Failed to get top-level node!");
			return;
		}
		
		// Kept so the catch block can roll back to the last good array when any field is missing
		// or malformed.
		GamePromotionInfo[] previous_promotion_info = m_promotion_info;
		try
		{
			// A key that is missing gives null from the Hashtable; a value of the wrong type
			// throws InvalidCastException, which the catch block handles.
			ArrayList data = (ArrayList)root["Timers"];
			
			if(data == null)
			{
				Debug.LogError("InternalCrossPromoUI.populate_promotion_info_from_json: Root Object (Timers) not found. Exiting Function.");
				return;
			}
			
			foreach(Hashtable entry in data)
			{
				keys = entry.Keys.GetEnumerator();
				
				if(keys.MoveNext() == false)
				{
					Debug.LogError("InternalCrossPromoUI.populate_promotion_info_from_json: Failed to get entry info!");
					return;
				}
				
				DateTime time;
				if(DateTime.TryParse((string)entry["StartTime"], out time) == false)
				{
					Debug.LogError("InternalCrossPromoUI.populate_promotion_info_from_json: Start Time not found. Exiting Function.");
					return;
				}

				// Only timers whose start time has passed are used; each one rebuilds the array,
				// so with two past timers the second one's promotions remain.
				if(DateTime.Now > time)
				{
					// A missing key throws on ToString and rolls the whole parse back; only a
					// value that is present but unparseable logs this warning and continues.
					if(int.TryParse(entry["TimeBetweenPromotions"].ToString(), out m_promotion_delay_time) == false)
					{
						Debug.LogWarning("InternalCrossPromoUI.populate_promotion_info_from_json: Time between Promotions not found. Continuing with parse.");
					}

					ArrayList promos = (ArrayList)entry["CrossPromotions"];

					if(promos == null)
					{
						Debug.LogError("InternalCrossPromoUI.populate_promotion_info_from_json: List of promotions not found. Exiting function.");
						return;
					}

					// Replaces the serialized defaults; a missing key in any promotion throws and
					// the catch puts back the previous array.
					m_promotion_info = new GamePromotionInfo[promos.Count];

					int counter = 0;

					foreach(Hashtable promo in promos)
					{
						m_promotion_info[counter] = new GamePromotionInfo();
						m_promotion_info[counter].m_texture_url = promo["TextureURL"].ToString();

						// The download starts before the rest of the entry is read, so it still
						// runs if a later field throws.
						get_texture_from_server(m_promotion_info[counter].m_texture_url);
						m_textures_being_retrieved++;

						m_promotion_info[counter].m_promotional_app = AppType.None;

						m_promotion_info[counter].m_promotional_app_android_url = promo["PromotionalAppAndroidURL"].ToString();
						m_promotion_info[counter].m_promotional_app_ios_external_url = promo["PromotionalAppiOSExternalURL"].ToString();
						m_promotion_info[counter].m_promotional_app_ios_internal_url = promo["PromotionalAppiOSInternalURL"].ToString();

						m_promotion_info[counter].m_game_name = promo["GameName"].ToString();
						Debug.Log("InternalCrossPromoUI.populate_promotion_info_from_json: Setting up " + m_promotion_info[counter].m_game_name + " promotion.");

						// int.Parse throws on a non-numeric reward, which discards every promotion
						// parsed so far.
						m_promotion_info[counter].m_reward = int.Parse(promo["CurrencyReward"].ToString());

						ArrayList platforms = (ArrayList)promo["AffectedPlatforms"];

						if(platforms != null)
						{
							m_promotion_info[counter].m_affected_platforms = new string[platforms.Count];

							for(int j = 0; j < platforms.Count; ++j)
							{
								m_promotion_info[counter].m_affected_platforms[j] = platforms[j].ToString();
							}
						}
						
						counter+=1;
					}
				}
			}
		}
		catch(Exception e)
		{
			Debug.LogError("InternalCrossPromoUI.populate_promotion_info_from_json: Failed to deserialize JSON! " + e.Message);
			m_promotion_info = previous_promotion_info;
			return;
		}

		// Runs only after a successful parse. The refresh that follows comes from
		// texture_received, so an empty promotion list starts no downloads and triggers no refresh
		// from here.
		find_current_promo();
	}

	public virtual void get_texture_from_server(string url)
	{

	}

	public virtual void texture_received(string url, Texture2D response)
	{
		// A null texture returns before the count goes down, so the count stays above zero and
		// update_promo_active keeps PromoActive false.
		if(response == null)
		{
			return;
		}

		if(string.IsNullOrEmpty(url) == false && response != null)
		{
			for(int i = 0; i < m_promotion_info.Length; ++i)
			{
				// Every entry that shares the URL receives the same texture.
				if(url == m_promotion_info[i].m_texture_url)
				{
					m_promotion_info[i].m_texture = response;
					Debug.Log("InternalCrossPromoUI.texture_received: Texture found and set.");
				}
			}
		}

		m_textures_being_retrieved--;

		if(m_textures_being_retrieved < 1)
		{
			refresh();
		}
	}
	
	/// <summary>
	/// Leaves the index at the first entry that is neither completed nor installed, or at Length if
	/// there is none. is_app_installed reads the entry being scanned, e.g. completed "A-" with
	/// entries [A, B] skips A and stops at B unless B is installed.
	/// </summary>
	public virtual void find_current_promo()
	{
		m_current_active_promo = 0;

		while(m_current_active_promo < m_promotion_info.Length)
		{
			if(m_completed_promotions.Contains(m_promotion_info[m_current_active_promo].m_game_name + "-") == false && is_app_installed() == false)
			{
				Debug.Log("InternalCrossPromoUI.find_current_promo: Chosen Promotion is " + m_promotion_info[m_current_active_promo].m_game_name);
				break;
			}

			m_current_active_promo++;
		}
	}
	
	public virtual void initialize_promotion_info()
	{
		// Saved progress is loaded before the texture is applied, and refresh relies on it being
		// current before update_promo_active runs.
		load_instance_data();

		if(m_current_active_promo < m_promotion_info.Length)
		{
			if(m_button_textures != null)
			{
				for(int i = 0; i < m_button_textures.Length; ++i)
				{
					m_button_textures[i].mainTexture = m_promotion_info[m_current_active_promo].m_texture;
				}
			}
		}
	}
	
	public static void refresh()
	{
		if(s_instance != null)
		{
			s_instance.initialize_promotion_info();
			s_instance.update_promo_active();
		}
	}
	
	public virtual void update_promo_active()
	{
		// The && operators short-circuit, so check_status, which can grant rewards and save, runs
		// only when the index is in range. It runs even while textures are still pending, because
		// that test comes last.
		PromoActive = (m_current_active_promo < m_promotion_info.Length) && verify_cross_promo_active(s_instance.is_app_installed()) && (m_textures_being_retrieved <= 0);
	}
	
	public virtual bool is_app_installed()
	{
		// We always want to be able to show the cross promo on the Editor.
		if(Application.isEditor)
		{
			return false;
		}
		
		string package_name = string.Empty;

		// A named app type is resolved to a package through URLData; an entry with no type falls
		// back to its Android URL.
		if(get_promotional_app() == AppType.None)
		{
			package_name = get_promotional_app_android_url();
		}
		else
		{
			package_name = URLData.Instance.get_package_by_app_type(get_promotional_app());
		}

		Debug.Log("InternalCrossPromoUI.is_app_installed: promotional_app = " + package_name);
		return MarketUtilities.is_application_installed(package_name);
	}
	
	private bool verify_cross_promo_active(bool is_installed)
	{
		return check_status(is_installed);
	}
	
	/// <summary>
	/// An installed app or a platform mismatch ends the current promotion: a promotion in progress
	/// pays out and is marked completed, any other state moves the index past it. The result is
	/// true only for an uninstalled, platform-matching promotion below COMPLETED.
	/// </summary>
	private bool check_status(bool is_installed)
	{
		bool is_based_on_platform = current_promo_affects_platform();

		if(is_installed == true || is_based_on_platform == false)
		{
			if(m_current_promo_status == (int)InternalCrossPromoUIStatus.IN_PROGRESS)
			{
				Debug.Log("InternalCrossPromoUI.check_status: Promo was started but not finished.");

				give_reward();

				m_current_promo_status = (int)InternalCrossPromoUIStatus.COMPLETED;
				// With the default delay of 24, the completed status lasts until 24 hours from
				// now, when load_instance_data resets it to 0.
				m_time_to_start_next_promo = DateTime.Now.AddHours(m_promotion_delay_time);
				m_completed_promotions = m_completed_promotions + m_promotion_info[m_current_active_promo].m_game_name + "-";
				
				save_instance_data();
			}
			else
			{
				// The save call stores status, completed names and time but not this index, so the
				// skip holds only until find_current_promo runs again.
				m_current_active_promo++;
				save_instance_data();
			}
		}
		
		return is_installed == false && is_based_on_platform == true && m_current_promo_status < (int)InternalCrossPromoUIStatus.COMPLETED;
	}
	
	public virtual void give_reward()
	{

	}
	
	public virtual void activate_button(bool active)
	{
		// The centred promo layout shows when the promotion is active and buttons are centred; the
		// default layout shows when it is inactive and centred; the 3by4 button shows only when it
		// is active and not centred.
		bool are_power_buttons_in_center = SolutionUIManager.ArePowerButtonsInCenter;

		if(m_promo_layout != null)
		{
			foreach(Transform child in m_promo_layout.transform)
			{
				UnityHelper.set_active_and_tag(child.gameObject, active && are_power_buttons_in_center, "Untagged", "Keep Off");
			}
		}
		
		if(m_default_layout != null)
		{
			foreach(Transform child in m_default_layout.transform)
			{
				UnityHelper.set_active_and_tag(child.gameObject, !active && are_power_buttons_in_center, "Untagged", "Keep Off");
			}
		}

		if(m_3by4_promo_button != null)
		{
			UnityHelper.set_active_and_tag(m_3by4_promo_button, active && !are_power_buttons_in_center, "Untagged", "Keep Off");
		}
	}

	public virtual void show_cross_promo_popup()
	{
		// Offline players get the no-internet message, and no event is raised and no popup is
		// opened.
		if(NetworkStateManager.isConnected == false)
		{
			PopupMessage.instance.show_no_internet_message();
			return;
		}

		if(InternalCrossPromoPopUp.s_internal_cross_promo_action != null)
		{
			InternalCrossPromoPopUp.s_internal_cross_promo_action("CrossPromoButtonPressed", get_promotional_app().ToString());
		}

		m_popup_object = PopupUIManager.Instance.get_popup(PopupBase.PopupType.InternalCrossPromo);
		
		if(m_popup_object != null)
		{
			m_popup_object.show();
		}
	}
	
	public static bool promotion_completed()
	{
		Debug.Log("Checking if Promotion completed.");

		refresh();
		// Also true when no promotion remains, when the platform does not match, or while textures
		// are still pending, not just after a reward.
		return s_promo_active == false;
	}
	
	public void on_resume_listener(bool restart)
	{
		// The restart flag is ignored; every resume downloads the promotion data again.
		get_promotion_info_from_server();
	}
	
	public virtual void load_instance_data()
	{
		m_current_promo_status = PlayerPrefs.GetInt(PROMO_STATUS, 0);
		m_completed_promotions = PlayerPrefs.GetString(COMPLETED_PROMOS, string.Empty);
		// With no stored date the time falls back to DateTime.MinValue, so a completed status
		// resets at once.
		m_time_to_start_next_promo = TimeUtility.get_date_from_key(NEXT_PROMO_TIME, DateTime.MinValue);
		
		// Once the wait has passed, a completed status goes back to 0 so the next promotion can
		// become active.
		if(DateTime.Now > m_time_to_start_next_promo && m_current_promo_status == (int)InternalCrossPromoUIStatus.COMPLETED)
		{
			m_current_promo_status = 0;
		}
	}
	
	public virtual void save_instance_data()
	{
		PlayerPrefs.SetInt(PROMO_STATUS, m_current_promo_status);
		PlayerPrefs.SetString(COMPLETED_PROMOS, m_completed_promotions);
		TimeUtility.save_date_with_key(NEXT_PROMO_TIME, m_time_to_start_next_promo);
	}

	[Serializable]
	public class GamePromotionInfo
	{
		public Texture m_texture = null;
		public AppType m_promotional_app = AppType.CoinDozer;
		public string m_promotional_app_android_url = string.Empty;
		public string m_promotional_app_ios_external_url = string.Empty;
		public string m_promotional_app_ios_internal_url = string.Empty;
		public string m_texture_url = string.Empty;
		public string m_game_name = "Coin Dozer";
		public int m_reward = 100;
		public string[] m_affected_platforms = new string[] {"ios", "googleplay", "amazon"};
	}
}
