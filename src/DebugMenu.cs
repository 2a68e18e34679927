/*
 * Builds a debug-only popup menu of cheat and test actions that runs as a stack of nested menus.
 * On startup, a non-debug build destroys the object; a debug build waits a few frames, builds the
 * main menu and places it at the bottom of m_menu_stack. Each submenu is rebuilt from scratch
 * whenever it is opened, and then pushed. menu_item_selected looks up the chosen label in the top
 * menu's dictionary and runs its action. Toggle actions subscribe handlers to main-screen button
 * events, which start coroutines that unlock, reset or auto-complete puzzle groups.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DebugMenu : MonoBehaviour
{
    /// <summary>
    /// One menu page: an ordered list of labels for display, plus a map from each selectable label
    /// to its action.
    /// </summary>
    private class FunctionMenu
    {
        public const string MAIN_MENU = "main_menu";
        public const string POWER_MENU = "power_menu";
        public const string ADS_MENU = "ads_menu";
        public const string COINS_MENU = "coins_menu";
        public const string SERVER_MENU = "server_menu";
        public const string UI_MENU = "ui_menu";
        public const string AUTOMATION_MENU = "automation_menu";

        /// <summary>
        /// Holds only entries that have an action, so separators appear on screen but can never be
        /// selected.
        /// </summary>
        public Dictionary<string, System.Action> function_dictionary;
        /// <summary>
        /// Display order of every label, including separators; this list is handed directly to the
        /// popup as its items.
        /// </summary>
        public List<string> function_list;

        public FunctionMenu(string name)
        {
            Name = name;

            function_dictionary = new Dictionary<string, System.Action>();
            function_list = new List<string>();
        }

        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// A null action adds the label to the display list only, so MENU_SEPARATOR can be inserted
        /// many times. A repeated label with a non-null action makes Dictionary.Add throw.
        /// </summary>
        public void insert_into_menu(string item_name, System.Action action_to_execute)
        {
            if (action_to_execute != null)
            {
                function_dictionary.Add(item_name, action_to_execute);
            }
            function_list.Add(item_name);
        }
    }

    /// <summary>
    /// Number of end-of-frame waits made before the main menu is built.
    /// </summary>
    const int NUM_FRAMES_TO_WAIT_FOR_INITIALIZATION = 3;
    const string MENU_SEPARATOR = "----------";
    /// <summary>
    /// Used both as the label and as the dictionary key that marks a menu as already having its
    /// back entry.
    /// </summary>
    const string BACK_SELECTION ="--! BACK";

    [SerializeField]
    UIPopupList m_popup_list;

    [SerializeField]
    UILabel m_fps_label;

    /// <summary>
    /// Always refers to the dictionary of the menu currently shown, so a selection is resolved only
    /// against that page.
    /// </summary>
    Dictionary<string, System.Action> m_current_function_dictionary = new Dictionary<string, System.Action>();
    /// <summary>
    /// The main menu sits at the bottom of this stack and is never popped, because go_back_a_menu
    /// only pops while more than one menu is present.
    /// </summary>
    Stack<FunctionMenu> m_menu_stack = new Stack<FunctionMenu>();

    /// <summary>
    /// These three flags record which main-screen event handlers are currently subscribed.
    /// powers_menu reads them to choose between the ON and OFF label.
    /// </summary>
    bool m_unlock_mode_on = false;

    bool m_auto_complete_group_on = false;

    bool m_reset_group_complete_on = false;

    /// <summary>
    /// Starts at 0, so the first Update with a nonzero width also triggers on_screen_change.
    /// </summary>
    int m_screen_width;
	
	public void refresh()
	{
		// If the popup menu is open, and you're on the main screen if needed, this will force a refresh of the debug menu.
		// Needed for PreLaunchDebugMenu.cs, since the order things are refreshed when new scene is loaded is out of our control - detailed in BUG-11231.
		if( m_popup_list.isOpen && m_menu_stack.Count > 1 && m_menu_stack.Peek().Name == FunctionMenu.POWER_MENU )
		{
			// Popping the stale power menu and then building a new one makes the ON/OFF labels
			// match the flags that have just changed.
			go_back_a_menu();
			powers_menu();
		}
	}

    #region Initialization
    void Start()
    {
        // Outside debug builds, the whole GameObject is removed, so no menu is ever built.
        if (Debug.isDebugBuild == false)
        {
            Destroy(this.gameObject);
        }
        else
        {
            StartCoroutine(init_coroutine());
        }
    }

    /// <summary>
    /// Waits one fixed update, then deactivates and reactivates the popup's GameObject so that it
    /// is rebuilt for the current layout.
    /// </summary>
    private IEnumerator on_screen_change()
    {
        yield return new WaitForFixedUpdate();

        m_popup_list.gameObject.SetActive(false);
        m_popup_list.gameObject.SetActive(true);
    }

    /// <summary>
    /// Builds the main menu after NUM_FRAMES_TO_WAIT_FOR_INITIALIZATION end-of-frame waits, then
    /// runs the same re-enable step used when the screen width changes.
    /// </summary>
    IEnumerator init_coroutine()
    {
        // Wait for the IAP List to be created.
        for (int i = 0; i < NUM_FRAMES_TO_WAIT_FOR_INITIALIZATION; ++i)
        {
            yield return new WaitForEndOfFrame();
        }

        create_main_menu();

        StartCoroutine( on_screen_change() );
    }

    void create_main_menu()
    {
        // Main Menu
        FunctionMenu main_menu = new FunctionMenu(FunctionMenu.MAIN_MENU);
        // Server entries and the theme, new-buyer and setlist IAP entries exist only when the
        // current game is EliteEagle.
        if (PuzzleMain.CurrentGame == PuzzleMain.CurrentGameType.EliteEagle)
        {
            main_menu.insert_into_menu("SERVER !--", server_menu);
        }
        main_menu.insert_into_menu("ADS !--", ads_menu);
        main_menu.insert_into_menu("COINS !--", coins_menu);
        main_menu.insert_into_menu("POWERS !--", powers_menu);
        main_menu.insert_into_menu("AUTOMATION !--", automation_menu);
        main_menu.insert_into_menu(MENU_SEPARATOR, null);
        main_menu.insert_into_menu("Begin sale", () => begin_sale());
        main_menu.insert_into_menu("Show Ad IAP", () => show_ad_remover_iap());
        main_menu.insert_into_menu("Show Wait IAP", () => show_wait_remover_iap());
        if (PuzzleMain.CurrentGame == PuzzleMain.CurrentGameType.EliteEagle)
        {
            main_menu.insert_into_menu("Show Buy Themes IAP", () => show_buy_themes_iap());
            main_menu.insert_into_menu("Show New Buyer IAP", () => show_new_buyer_iap());
            main_menu.insert_into_menu("Show Unlock All Setlists IAP", () => show_unlock_setlists_iap());
        }

        // The main menu is made current and pushed directly rather than through open_sub_menu, so
        // the popup is not opened at startup.
        set_current_menu(main_menu);

        m_menu_stack.Push(main_menu);


    }

    void ads_menu()
    {
        FunctionMenu ads_menu = new FunctionMenu(FunctionMenu.ADS_MENU);
        ads_menu.insert_into_menu("refresh banner ad", () => AdSystem.next_banner());
        ads_menu.insert_into_menu("flurry fetch & show ad", () => SongAdLogic.on_free_coins_button_click());
        open_sub_menu(ads_menu);
    }

    void coins_menu()
    {
        FunctionMenu coins_menu = new FunctionMenu(FunctionMenu.COINS_MENU);
        coins_menu.insert_into_menu("+100 coins", () => add_coins(100));
        coins_menu.insert_into_menu("+1000 coins", () => add_coins(1000));
        coins_menu.insert_into_menu("+10000 coins", () => add_coins(10000));
        coins_menu.insert_into_menu("Infinite Coins!", () => infinite_coins());
        coins_menu.insert_into_menu(MENU_SEPARATOR, null);
        // The amount is read when the item is clicked, not when the menu is built. With 250 coins
        // this passes -250, which brings the balance to zero.
        coins_menu.insert_into_menu("0 coins", () => add_coins(-PowerManager.Instance.CurrentCurrency));
        open_sub_menu(coins_menu);
    }

    /// <summary>
    /// Rebuilt each time it is opened, so the platinum entries and the three toggle labels reflect
    /// the state at that moment. Each toggle entry's action is the opposite of its label, so
    /// choosing "OFF" turns the mode on.
    /// </summary>
    void powers_menu()
    {
        FunctionMenu power_menu = new FunctionMenu(FunctionMenu.POWER_MENU);
        power_menu.insert_into_menu("Remove letters", () => max_out_power(PowerBase.PowerType.RemoveLetter, true));
        power_menu.insert_into_menu("Solve puzzle", () => max_out_power(PowerBase.PowerType.SolveLetter, true));
        power_menu.insert_into_menu("Solve puzzle - no popup", () => max_out_power(PowerBase.PowerType.SolveLetter, false));
        power_menu.insert_into_menu(MENU_SEPARATOR, null);
		// Platinum Features
        if (PuzzleGroupManager.Instance.CurrentPuzzleGroup != null && PuzzleGroupManager.Instance.CurrentPuzzleGroup.IsPlatinumMode)
        {
            power_menu.insert_into_menu("Solve platinum - one record", () => solve_puzzle_group(1));
            power_menu.insert_into_menu("Solve platinum - two records", () => solve_puzzle_group(2));
            power_menu.insert_into_menu("Solve platinum - three records", () => solve_puzzle_group(3));
        }
        else
        {
            power_menu.insert_into_menu("Solve puzzle group", () => solve_puzzle_group());
        }
        power_menu.insert_into_menu(MENU_SEPARATOR, null);
        if (m_unlock_mode_on)
        {
            power_menu.insert_into_menu("Unlock next selection - ON", () => turn_off_group_unlocking());
        }
        else
        {
            power_menu.insert_into_menu("Unlock next selection - OFF", () => turn_on_group_unlocking());
        }
        if(m_auto_complete_group_on)
        {
            power_menu.insert_into_menu("Auto Complete Group - ON", () => turn_off_auto_complete_group());
        }
        else
        {
            power_menu.insert_into_menu("Auto Complete Group - OFF", () => turn_on_auto_complete_group());
        }
        if (m_reset_group_complete_on)
        {
            power_menu.insert_into_menu("Reset Selected Group - ON", () => turn_off_reset_group());
        }
        else
        {
            power_menu.insert_into_menu("Reset Selected Group - OFF", () => turn_on_reset_group());
        }

        open_sub_menu(power_menu);
    }

    void automation_menu()
    {
        FunctionMenu automate_menu = new FunctionMenu(FunctionMenu.AUTOMATION_MENU);

        automate_menu.insert_into_menu("Begin Input Loggine", () => begin_input_logging());
        automate_menu.insert_into_menu("End Input Logging", () => end_input_logging());
        automate_menu.insert_into_menu("Save Progress", () => save_progress());

        open_sub_menu(automate_menu);
    }

    void server_menu()
    {
        FunctionMenu server_menu = new FunctionMenu(FunctionMenu.SERVER_MENU);
        server_menu.insert_into_menu("ask for manifest.json", () => DownloadManager4Pics.Instance.ask_server_for_bundle_download_info());
        server_menu.insert_into_menu("clear download cache", () => Caching.CleanCache());
        open_sub_menu(server_menu);
    }

    #endregion Initialization

    #region Menu Input Management
    /// <summary>
    /// Appends the separator and back entry only once per menu object, so going back to a menu that
    /// was kept on the stack does not duplicate them. The main menu also gets a back entry, which
    /// only closes the popup.
    /// </summary>
    void set_current_menu(FunctionMenu menu)
    {
        if (menu.function_dictionary.ContainsKey(BACK_SELECTION) == false)
        {
            menu.insert_into_menu(MENU_SEPARATOR, null);
            menu.insert_into_menu(BACK_SELECTION, go_back_a_menu);
        }

        m_current_function_dictionary = menu.function_dictionary;
        m_popup_list.items = menu.function_list;
    }

    // Used to add a submenu to the current menu.
    void open_sub_menu(FunctionMenu menu)
    {
        m_popup_list.Close();
        set_current_menu(menu);
        m_menu_stack.Push(menu);
        m_popup_list.Open();
    }

    /// <summary>
    /// Shows the menu below the top without rebuilding it, so its labels are the ones created when
    /// it was first opened. With only the main menu left, this just closes the popup.
    /// </summary>
    void go_back_a_menu()
    {
        if (m_menu_stack.Count > 1)
        {
            m_popup_list.Close();

            FunctionMenu old_menu = m_menu_stack.Pop();
            FunctionMenu new_menu = m_menu_stack.Peek();

            set_current_menu(new_menu);

            m_popup_list.Open();
        }
        else
        {
            m_popup_list.Close();
        }
    }
    #endregion Menu Input Management

    #region Debug/Testing Menu

    void Update()
    {
        // Close the menu if person uses the back button or escape key. 
        if (Input.GetKeyUp(KeyCode.Escape) || Input.GetKeyUp(KeyCode.Menu))
        {
            m_popup_list.Close();
        }

        if (m_fps_label != null)
        {
            m_fps_label.text = GCProfilerScript.get_average_fps().ToString() + " FPS";
        }

        // A width change restarts the popup refresh coroutine, so each resize rebuilds the popup
        // once.
        if( m_screen_width != Screen.width )
        {
            m_screen_width = Screen.width;
            StartCoroutine( on_screen_change() );
        }
    }

	// handle selection change for popup list
    public void menu_item_selected()
    {
        System.Action selected_action = null;
        // Separators and any value without an action are ignored. The click sound plays before the
        // action runs.
        if (m_current_function_dictionary.TryGetValue(m_popup_list.value, out selected_action) && selected_action != null)
        {
            SoundManager.play_sound_static(SoundItem.SoundEnum.BUTTON_CLICK, 0.0f);
            selected_action();
        }

        // The selection is cleared after every pick, whether or not an action ran.
        m_popup_list.value = null;
    }

    void add_coins(int coins)
    {
        PowerManager.Instance.change_currency_amount(coins, false, false);
    }

    void infinite_coins()
    {
        PowerManager.Instance.InfiniteCoinsEnabled = !PowerManager.Instance.InfiniteCoinsEnabled;
    }

    /// <summary>
    /// Does nothing without a current puzzle or while a tutorial is showing. The power's cost is
    /// set to zero before each of up to 14 uses and restored from OriginalCurrencyCost afterwards.
    /// The loop stops at the first use that reports failure.
    /// </summary>
    void max_out_power(PowerBase.PowerType power_type, bool show_success_popup)
    {
        Puzzle currentPuzzle = PuzzleGroupManager.Instance.CurrentPuzzle;
        if (currentPuzzle != null && TutorialManager.Instance.is_tutorial_showing() == false )
        {
            PowerBase power = PowerManager.Instance.get_power(power_type);
            if (power != null)
            {
                // Hackish, but does the trick for now.
                const int SOLVE_MAX_POWER_THOROUGHNESS = 14;

                for (var i = 0; (i < SOLVE_MAX_POWER_THOROUGHNESS); i++)
                {
                    power.currency_cost = 0;
                    if (PowerManager.Instance.use_power(power_type) == false)
                        break;
                }
                power.currency_cost = power.OriginalCurrencyCost;

                // If the success popups are currently open, close them immediately.
                if( show_success_popup == false )
                {
                    if( PuzzleGroupManager.Instance.IsCurrentPuzzleGroupPlatinum == false )
                    {
                        PopupSuccess success_popup = PopupUIManager.Instance.get_popup( PopupBase.PopupType.Success ) as PopupSuccess;
                        if( success_popup != null )
                        {
                            success_popup.dismiss();
                        }
                    }
                    else
                    {
                        PopupPlatinumSuccess success_popup = PopupUIManager.Instance.get_popup( PopupBase.PopupType.PlatinumSuccess ) as PopupPlatinumSuccess;
                        if( success_popup != null )
                        {
                            success_popup.dismiss();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sounds are suppressed for the whole batch and turned back on at the end. platinum_count is
    /// applied only in platinum mode, and the non-platinum entry leaves it at its default of 0.
    /// </summary>
    void solve_puzzle_group( int platinum_count = 0 )
    {
        SoundManager.SuppressSounds = true; // Suppress sounds
        PuzzleGroup current_puzzle_group = PuzzleGroupManager.Instance.CurrentPuzzleGroup;
        if (current_puzzle_group != null)
        {
            if( current_puzzle_group.IsPlatinumMode )
            {
                current_puzzle_group.debug_set_platinum_records( platinum_count );
            }

            // One max_out_power call per unfinished puzzle. With 3 of 10 puzzles completed, it
            // runs 7 times.
            for (int i = current_puzzle_group.NumberOfPuzzlesCompleted; i < current_puzzle_group.TotalNumberOfPuzzles; ++i)
            {
                max_out_power(PowerBase.PowerType.SolveLetter, false);
            }
        }
        SoundManager.SuppressSounds = false;
    }

    void begin_sale()
    {
        // Dismiss the menu before the dialog pops up.
        PopupUIManager.Instance.dismiss_top_popup();

        IAPSaleGeneric.debug_begin_sale();
    }

    void show_ad_remover_iap()
    {
        // Dismiss the menu before the dialog pops up.
        PopupUIManager.Instance.dismiss_top_popup();

        PopupSpecialIAP.set_debug_iap_offer(IAPIDs.IAPAdDisabler);
        PopupUIManager.Instance.show_popup(PopupBase.PopupType.SpecialIAP);
    }

    void show_wait_remover_iap()
    {
        // Dismiss the menu before the dialog pops up.
        PopupUIManager.Instance.dismiss_top_popup();

        PopupSpecialIAP.set_debug_iap_offer(IAPIDs.IAPWaitDisabler);
        PopupUIManager.Instance.show_popup(PopupBase.PopupType.SpecialIAP);
    }

    void show_buy_themes_iap()
    {
        // Dismiss the menu before the dialog pops up.
        PopupUIManager.Instance.dismiss_top_popup();

        PopupSpecialIAP.set_debug_iap_offer(IAPIDs.IAPBuyAllThemes);
        PopupUIManager.Instance.show_popup(PopupBase.PopupType.SpecialIAP);
    }

    void show_new_buyer_iap()
    {
        // Dismiss the menu before the dialog pops up.
        PopupUIManager.Instance.dismiss_top_popup();

        PopupSpecialIAP.set_debug_iap_offer(IAPIDs.IAPNewBuyerIAP);
        PopupUIManager.Instance.show_popup(PopupBase.PopupType.SpecialIAP);
    }

    void show_unlock_setlists_iap()
    {
        // The IAP lookup runs twice. If it returns null, the method returns before the top popup
        // is dismissed, so nothing changes.
        if (PurchaseUX.retrieve_correct_case_unlock_all_setlists_iap() == null)
        {
            return;
        }

        // Dismiss the menu before the dialog pops up.
        PopupUIManager.Instance.dismiss_top_popup();

        PopupSpecialIAP.set_debug_iap_offer(PurchaseUX.retrieve_correct_case_unlock_all_setlists_iap());
        PopupUIManager.Instance.show_popup(PopupBase.PopupType.SpecialIAP);
    }

    /// <summary>
    /// Each turn_on/turn_off pair adds and removes the same handler and flips its flag. It then
    /// calls refresh so the open power menu shows the new label.
    /// </summary>
    void turn_on_group_unlocking()
    {
        GameUIManager.MainScreen.m_locked_group_button_clicked += unlock_any_group;

        m_unlock_mode_on = true;

        refresh();
    }

    void turn_off_group_unlocking()
    {
        GameUIManager.MainScreen.m_locked_group_button_clicked -= unlock_any_group;

        m_unlock_mode_on = false;

        refresh();
    }

    void turn_on_auto_complete_group()
    {
        GameUIManager.MainScreen.m_load_puzzle_group_button_clicked += auto_complete_group;

        m_auto_complete_group_on = true;

        refresh();
    }

    void turn_off_auto_complete_group()
    {
        GameUIManager.MainScreen.m_load_puzzle_group_button_clicked -= auto_complete_group;

        m_auto_complete_group_on = false;

        refresh();
    }

    void turn_on_reset_group()
    {
        // Reset mode listens to both the locked-group and the platinum-load events. The
        // locked-group event may also carry unlock_any_group at the same time.
        GameUIManager.MainScreen.m_locked_group_button_clicked += reset_group_complete_status;

        GameUIManager.MainScreen.m_platinum_load_puzzle_group_button_clicked += reset_group_complete_status;

        m_reset_group_complete_on = true;

        refresh();
    }

    void turn_off_reset_group()
    {
        GameUIManager.MainScreen.m_locked_group_button_clicked -= reset_group_complete_status;

        GameUIManager.MainScreen.m_platinum_load_puzzle_group_button_clicked -= reset_group_complete_status;

        m_reset_group_complete_on = false;

        refresh();
    }

    /// <summary>
    /// These three handlers only start coroutines, so the group change happens after the button
    /// event itself has returned.
    /// </summary>
    void unlock_any_group(int puzzle_group_index)
    {
        StartCoroutine( wait_for_end_of_frame_to_unlock(puzzle_group_index) );
    }

    void auto_complete_group(int puzzle_group_index)
    {
        StartCoroutine( wait_a_second_to_complete(puzzle_group_index) );
    }

    void reset_group_complete_status(int puzzle_group_index)
    {
        StartCoroutine( wait_for_end_of_frame_to_reset_group_progress(puzzle_group_index) );
    }

    /// <summary>
    /// After the end of the frame, the group is unlocked. If auto-complete is also on, the puzzle
    /// screen is opened and the delayed completion is started.
    /// </summary>
    IEnumerator wait_for_end_of_frame_to_unlock(int puzzle_group_index)
    {
        yield return new WaitForEndOfFrame();

        PuzzleGroup puzzle_group = PuzzleGroupManager.Instance.get_puzzle_group(puzzle_group_index);
        if (puzzle_group != null)
        {
			puzzle_group.set_puzzle_group_locked_state(false);
			
			// Hack to unlock group and have it load - a little hacky, seems to work in all cases we've tried.
			if(m_auto_complete_group_on == true)
			{
				GameUIManager.Instance.switch_to_core_screen(GameUIManager.PanelScreenTypes.PuzzleScreen, true);
	            auto_complete_group(puzzle_group_index);
			}
        }
    }

    /// <summary>
    /// The flag is checked again after the one-second wait, so turning auto-complete off in that
    /// time cancels the completion.
    /// </summary>
    IEnumerator wait_a_second_to_complete(int puzzle_group_index)
    {
        yield return new WaitForSeconds(1f);
		
        PuzzleGroup puzzle_group = PuzzleGroupManager.Instance.get_puzzle_group(puzzle_group_index);
        if (m_auto_complete_group_on == true)
        {
            puzzle_group.load_puzzle_group();
            PuzzleGroupManager.Instance.switch_to_puzzle_group(puzzle_group_index);
            solve_puzzle_group();
        }
    }

    /// <summary>
    /// Reached from the automation submenu. The first go_back_a_menu returns to the main menu and
    /// the second closes the popup, so the menu is out of the way before logging starts.
    /// </summary>
    void begin_input_logging()
    {
        go_back_a_menu();
        go_back_a_menu();

        AutomationSetup.Instance.start_input_logging();
    }

    void end_input_logging()
    {
        go_back_a_menu();
        go_back_a_menu();

        InputLogger.end_logging();
    }

    void save_progress()
    {
        // The keyboard opens with an empty initial text, and the entered name is passed to
        // save_progress_keyboard_listener.
        AutomationSetup.open_keyboard( save_progress_keyboard_listener, System.String.Empty );
    }

    void save_progress_keyboard_listener( string file_name )
    {
        // Entering "level5" saves the state as "Progression_Save_level5".
        SaveSystem.save_game_state( "Progression_Save_" + file_name );
    }

    /// <summary>
    /// At the end of the frame, the group's completion status is cleared and the group is unlocked,
    /// in that order.
    /// </summary>
    IEnumerator wait_for_end_of_frame_to_reset_group_progress(int puzzle_group_index)
    {
        yield return new WaitForEndOfFrame();

        PuzzleGroup puzzle_group = PuzzleGroupManager.Instance.get_puzzle_group(puzzle_group_index);
        if (puzzle_group != null)
        {
            puzzle_group.reset_group_complete_status();
            puzzle_group.set_puzzle_group_locked_state(false);
        }
    }



    #endregion Debug/Testing Menu
}
