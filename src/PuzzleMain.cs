/*
 * Boots the puzzle game from a Unity scene object and holds its launch-wide static state. Awake
 * locks the screen to portrait, counts runs and records the first-launch time in the save system,
 * and subscribes to IAP initialization. Start loads manager data, hooks saving to pause and quit,
 * and starts a coroutine chain. That chain waits a frame, migrates old saves, late-initializes
 * managers, then creates plugin singletons with fixed-update gaps before raising the
 * finished-initializing event. Other code reads the run count, first-run time and new-buyer offer
 * settings through the static properties.
 */
#define PROFILING_ENABLED

using UnityEngine;
using System;
using System.Collections;


/// <summary>
/// The main entry of the puzzle logic of the game.
/// </summary>
public class PuzzleMain : MonoBehaviour
{

	public const string SAVE_STRING_NUMBER_OF_RUNS = "PuzzleMain::NumberOfRuns";
    private const string SONGZ_WAIT_DISABLER_PURCHASED = "PuzzleMain::SongzWaitDisablerPurchased";
    private const string MOVIEZ_WAIT_DISABLER_PURCHASED = "PuzzleMain::MoviezWaitDisablerPurchased";
    private const string SAVED_GAME_VERSION_STRING = "PuzzleMain::SavedGameVersionNumber";
	/// <summary>
	/// A saved game stamped with a different value is migrated by patch_game; only a saved value of
	/// 0 triggers cache cleanup and redownload.
	/// </summary>
	private const int GAME_VERSION_NUMBER = 1;

	/// <summary>
	/// Old PlayerPrefs key; instantiate_plugins copies its value into NotificationsManager and
	/// deletes it, so the migration happens once.
	/// </summary>
	const string LEGACY_PREF_NOTIFICATIONS_ENABLED = "notifications_enabled";
	/// <summary>
	/// Holds the count from before this launch, so 0 means the first run.
	/// </summary>
	private static int s_number_of_runs = 0;

    private static NotificationsManager s_notification_instance = null;

	private const string FIRST_RUN_PLAYER_PREF_STRING = "PuzzleMain::FirstRunTime";
    /// <summary>
    /// DateTime.MaxValue means "not known yet"; Awake replaces it with the saved or current time.
    /// </summary>
    private static DateTime s_first_run_time = DateTime.MaxValue;
    /// <summary>
    /// Compared with TotalDays using "&gt;", so 1.5 days since first run qualifies but exactly 1.0
    /// does not.
    /// </summary>
    private const int DAYS_BEFORE_NEW_BUYER = 1;

    /// <summary>
    /// Saving is skipped until load_instance_data sets this, so empty manager state is never
    /// written over saved data.
    /// </summary>
    private bool m_has_loaded = false;

	public enum CurrentGameType
	{
		/// <summary>
		/// Sentinel that the CurrentGame getter replaces on first read.
		/// </summary>
		None = -1,
		Songz = 0,
		Moviez = 1,
		// The maker's other games, named by code shared with them; never this game.
		EliteEagle,
		CrackingTheCase,
		PUZZLE
	}
	private static CurrentGameType s_current_game = CurrentGameType.None;

	private static bool s_is_game_building = false;

    private static bool s_new_buyer_iap_available = false;
    private static PopupSpecialIAP.PopupPlacement s_new_buyer_iap_popup_placement 
        = PopupSpecialIAP.PopupPlacement.GameStart;

    public static event Action s_game_has_finished_initializing_event = null;

	public static int NumberOfRuns { get { return s_number_of_runs; } }

	public static CurrentGameType CurrentGame {
		get {
			// Only this getter assigns the field, so the first read fixes it to Moviez.
			if (s_current_game == CurrentGameType.None)
			{
				s_current_game = CurrentGameType.Moviez;
			}
			return s_current_game;
		}
	}
	public static bool IsGameBuilding { get { return s_is_game_building; } set {s_is_game_building = value;} }

    public static bool NewBuyerIAPAvailable { get { return s_new_buyer_iap_available; }
        set { s_new_buyer_iap_available = value; } }

    public static PopupSpecialIAP.PopupPlacement NewBuyerIAPPopupPlacement { get { return s_new_buyer_iap_popup_placement; }
        set { s_new_buyer_iap_popup_placement = value; } }

    /// <summary>
    /// Uses local time; with the MaxValue sentinel still in place, before Awake, the span is hugely
    /// negative.
    /// </summary>
    public static TimeSpan TimeSinceFirstLaunch { get { return DateTime.Now - s_first_run_time; } }

	/// <summary>
	/// When the game loads.
	/// </summary>
	void Awake()
	{
		if (Debug.isDebugBuild)
		{
            Debug.Log("INTERNAL STORAGE LOCATION: " + DeviceUtilities.internal_storage_path);
            Debug.Log("EXTERNAL STORAGE LOCATION: " + DeviceUtilities.external_storage_path);
            Debug.Log("Application.persistentDataPath: " + Application.persistentDataPath);
		}

		init_orientation();

		// Only a warning; the reads and writes below still go through SaveSystem.
		if (!SaveSystem.IsInitialized)
		{
			Debug.LogWarning("SaveSystem not initialized by PuzzleMain::Awake()");
		}

		s_number_of_runs = SaveSystem.get_int(SAVE_STRING_NUMBER_OF_RUNS, 0);
		// Read then write back plus one: on a third launch 2 is read and 3 is stored.
		SaveSystem.set_int(SAVE_STRING_NUMBER_OF_RUNS, s_number_of_runs + 1);



		// A first run has no saved date, so the load is skipped and the block below stores the
		// current time.
		if (s_number_of_runs > 0)
		{
		    s_first_run_time = TimeUtility.get_date_from_key(FIRST_RUN_PLAYER_PREF_STRING, DateTime.MaxValue);
		}

        // Also covers later runs whose saved date is missing and falls back to MaxValue.
        if (s_first_run_time == DateTime.MaxValue)
        {
            s_first_run_time = DateTime.Now;
            TimeUtility.save_date_with_key(FIRST_RUN_PLAYER_PREF_STRING, s_first_run_time);
        }

        // The popup logic waits for IAP data because it checks purchase and sale state.
        IAPManager.Instance.on_initialized_event += show_iap_popup_init;

        string app_id_as_string = AppIDs.get_string_id(ValidAppIDs.GCNET_MIN_ID);
        if (!string.IsNullOrEmpty(app_id_as_string))
        {
            // Int32.Parse throws if the non-empty id is not a plain integer.
            RenleRia.Manager.AppId = Int32.Parse(app_id_as_string);
        }
        gameObject.AddComponent<RenleRiaManagerComponent>();
        // Metrics are skipped entirely when the OS version equals "2.3.5"; the flag passed is true
        // only on the first run.
        if (!UnityHelper.is_os_version_equal_to_this_version("2.3.5"))
            Metrics.initialize(s_number_of_runs == 0);
    }


    private void init_orientation()
    {
        Screen.orientation = ScreenOrientation.Portrait;

        // With every autorotation flag off, the orientation set above stays fixed.
        Screen.autorotateToPortrait = false;
        Screen.autorotateToPortraitUpsideDown = false;
        Screen.autorotateToLandscapeRight = false;
        Screen.autorotateToLandscapeLeft = false;
    }

    /// <summary>
    /// Start is called just before any of the Update methods is called the first time.
    /// </summary>
    void Start()
    {
        // Runs before the save handlers are attached, so any pause-triggered save already sees
        // m_has_loaded as true.
        load_instance_data();

        // Converting to Action picks the parameterless overload of save_instance_data.
        SessionManager.OnApplicationPauseEvent += save_instance_data;
        SessionManager.OnApplicationQuitEvent += save_instance_data;

        StartCoroutine(late_init());
	}

    // Classes need a frame to load after Awake. It seems as though the ad sytem needs at least one frame to self-init properly.
    // in Unity 4.3, there was a race condition on which was initialized first: puzzle main or dalratec.prefab.
    private IEnumerator late_init()
    {
        yield return new WaitForFixedUpdate();

        // A first run has no older save to migrate, so it is simply stamped with the current
        // version.
        if (NumberOfRuns != 0)
        {
            patch_game();
        }
        else
        {
            SaveSystem.set_int(SAVED_GAME_VERSION_STRING, GAME_VERSION_NUMBER);
        }


        PuzzleGroupManager.Instance.late_init();
        GameUIManager.Instance.late_init();
        InputLogger.init();



        StartCoroutine(instantiate_plugins());
    }

	private void patch_game()
    {
        // A save written before the version key existed reads as 0.
        int version_number_of_saved_game = SaveSystem.get_int(SAVED_GAME_VERSION_STRING, 0);
        bool is_patched = version_number_of_saved_game == GAME_VERSION_NUMBER;

        if (is_patched)
        {
            return;
        }


        if (version_number_of_saved_game == 0)
        {
            Caching.CleanCache();

            PuzzleGroupManager.Instance.redownload_available_groups();
        }

        SaveSystem.set_int(SAVED_GAME_VERSION_STRING, GAME_VERSION_NUMBER);
    }

    /// <summary>
    /// Creates plugin singletons one at a time, yielding fixed updates between them so each can
    /// initialize before the next starts.
    /// </summary>
    private IEnumerator instantiate_plugins()
    {
        UnityHelper.instantiate_singleton<SongMetrics>(null, "SongMetrics", 5);

        yield return new WaitForSeconds(1);


        { // notifications
            s_notification_instance = NotificationsManager.Instance;

            if (PlayerPrefs.HasKey(LEGACY_PREF_NOTIFICATIONS_ENABLED))
            {
                // The legacy value 1 means enabled, and a missing value defaults to enabled.
                s_notification_instance.NotificationsEnabled = PlayerPrefs.GetInt(LEGACY_PREF_NOTIFICATIONS_ENABLED, 1) == 1;
                PlayerPrefs.DeleteKey(LEGACY_PREF_NOTIFICATIONS_ENABLED);
            }
        }
        yield return new WaitForFixedUpdate();
        yield return new WaitForFixedUpdate();



        { // sales manager
            UnityHelper.instantiate_singleton<SalesManager>(PluginPrefabReferences.SalesManager, string.Empty, 5);

            yield return new WaitForFixedUpdate();
            yield return new WaitForFixedUpdate();
        }



        { // push notifications
            {
                UnityHelper.instantiate_singleton<PushNotificationsAndroid>(PluginPrefabReferences.PushNotifications, string.Empty, 5);

                yield return new WaitForFixedUpdate();
                yield return new WaitForFixedUpdate();
            }

            // The Tapjoy object is activated before the ad system singleton is created.
            TapjoyManager.Instance.gameObject.SetActive(true);
            UnityHelper.instantiate_singleton<AdSystem4Pics>(PluginPrefabReferences.AdSystem, string.Empty, 5);

            yield return new WaitForFixedUpdate();
            yield return new WaitForFixedUpdate();
        }



        SongAdLogic.initialize(); // sets up the events (done here due to threading race condition concerns with instantiate calls) first frame

        SocialNetworkingManager social_networking_manager = SocialNetworkingManager.Instance;

        StartCoroutine(finished_initializing());
    }

    /// <summary>
    /// The two extra fixed-update waits give the last plugins time to initialize before listeners
    /// are told the game is ready.
    /// </summary>
    private IEnumerator finished_initializing()
    {
        yield return new WaitForFixedUpdate();
        yield return new WaitForFixedUpdate();

        // Null when nothing has subscribed, so the event is raised only if it has listeners.
        if (s_game_has_finished_initializing_event != null)
        {
            s_game_has_finished_initializing_event();
        }
    }

    public static bool is_wait_disabler_purchased() // cases where we want to check if the user purchased the upgrade independent of the saved value, i.e. if it was refunded
    {
        // True if either the remove-wait offer or the new-buyer offer reports a purchase.
        bool iap_has_been_purchased = IAPOfferRemoveWait.HasPurchased || IAPOfferNewBuyer.HasPurchased;

        return iap_has_been_purchased;
    }

    public void show_iap_popup_init()
    {
        Case new_buyer_case_study = CaseStudyManager.get_current_case_study_case("NewBuyerIAP");

        // The offer needs the "offer" case from NewBuyerIAP and more than DAYS_BEFORE_NEW_BUYER
        // days since the first launch.
        NewBuyerIAPAvailable = (new_buyer_case_study != null && new_buyer_case_study.m_parameter_name == "offer"
            && (DateTime.Now - s_first_run_time).TotalDays > DAYS_BEFORE_NEW_BUYER);
        Case new_buyer_placement_case_study = CaseStudyManager.get_current_case_study_case("NewBuyerPlacementIAP");

        // Only the "PGcomplete" case moves the popup to puzzle-group completion, adding a handler
        // for that event; any other result, including null, keeps GameStart.
        if (new_buyer_placement_case_study != null && new_buyer_placement_case_study.m_parameter_name == "PGcomplete")
        {
            NewBuyerIAPPopupPlacement = PopupSpecialIAP.PopupPlacement.PuzzleGroupComplete;
            PuzzleGroupManager.s_puzzle_group_completed_and_popup_dismissed_event += show_iap_popup_puzzle_group_complete;
        }
        else
        {
            NewBuyerIAPPopupPlacement = PopupSpecialIAP.PopupPlacement.GameStart;
        }
        Debug.Log("PuzzleMain.show_iap_popup: IAPManager initialized, do we show?");
        // Checks the GameStart placement whatever placement was chosen above; can_show_popup
        // decides whether it applies.
        if (!IAPSaleGeneric.SalePopupShown
            && PopupSpecialIAP.can_show_popup(PopupSpecialIAP.PopupPlacement.GameStart))
        {
            PopupUIManager.Instance.show_popup(PopupBase.PopupType.SpecialIAP);
        }
    }

    public void show_iap_popup_puzzle_group_complete()
    {
        Debug.Log("PuzzleMain.show_iap_popup: Puzzle Group Complete, do we show?");
        if (!IAPSaleGeneric.SalePopupShown
        && PopupSpecialIAP.can_show_popup(PopupSpecialIAP.PopupPlacement.PuzzleGroupComplete))
        {
            PopupUIManager.Instance.show_popup(PopupBase.PopupType.SpecialIAP);
        }
    }

    /// <summary>
    /// Update is called once per frame.
    /// </summary>
    void Update()
    {
        // Escape is the Android back button in Unity; all three keys are sent to the UI manager as
        // a hardware button press.
        if (Input.GetKeyUp(KeyCode.Escape) || Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.Menu))
        {
            GameUIManager.Instance.hardware_button_pressed();
        }
    }

    /// <summary>
    /// This function is called when the MonoBehaviour will be destroyed.
    /// </summary>
    void OnDestroy()
    {
        // Results are written when this object is destroyed, usually at shutdown.
        CodeProfiler.output_results();
    }

    private void save_instance_data()
    {
        save_instance_data(false);
    }

    private void save_instance_data(bool new_session = false)
    {
        // Five managers are saved although load_instance_data loads only two, and the save system
        // writes its state to storage last.
        if (m_has_loaded)
        {
            PuzzleGroupManager.Instance.save_instance_data();
            PowerManager.Instance.save_instance_data();
            TutorialManager.Instance.save_instance_data();
            HintManager.Instance.save_instance_data();
            SocialNetworkingManager.Instance.save_instance_data();

            SaveSystem.save_game_state();
        }
    }

    /// <summary>
    /// PowerManager loads before PuzzleGroupManager, and only after both does saving become
    /// enabled.
    /// </summary>
    private void load_instance_data()
    {
        PowerManager.Instance.load_instance_data();
        PuzzleGroupManager.Instance.load_instance_data();

        m_has_loaded = true;
    }

}
