/*
 * Acts as a singleton hub that owns the UI root, tracks which of the two core screens (puzzle or
 * main) and which sub screen is showing, and creates sub screens such as exit, shop and settings
 * on first request. Awake stores the instance and subscribes to the GameUIPanel enable and disable
 * events; late_init must then run to create the main screen, pick the starting core screen and
 * hook up background rotation. register_display_object parents each screen under the screens root
 * and records it either in the fixed core-screen array or in the sub-screen list.
 * switch_to_core_screen, is_a_sub_screen_showing and the back-button chain all read from those two
 * collections. Panel events update the current core and sub screen, and the manager re-broadcasts
 * them through its own static events.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class is the main hub for manipulating all of the menus in the game
/// </summary>
public class GameUIManager : MonoBehaviour {
    
    #region custom types/enums/structs
    /// <summary>
    /// Values below MAIN_PANEL_SIZE index the core-screen array, and MAIN_PANEL_SIZE (2) is both
    /// that array's length and the divider GameUIPanel uses: any value above it counts as a sub
    /// screen. New core screens must go before it and new sub screens after it.
    /// </summary>
    public enum PanelScreenTypes {
        None = -1,
        // 2 main panels
        PuzzleScreen = 0,
        MainScreen,
        MAIN_PANEL_SIZE,
        // sub panels
        ExitSubScreen,
        ShopSubScreen,
        SettingsSubScreen,
        ThemeSubScreen,
    }
    #endregion
    
    #region data members + properties
    public const string KEEP_OFF_TAG      = "Keep Off";
    public const string UNTAGGED_TAG      = "Untagged";
    private DebugMenu m_debug_menu;
    
    [SerializeField]
    private GameObject m_screens_root;
    private List<GameObject> m_sub_screen_gameobjects = new List<GameObject>();
    /// <summary>
    /// Sized by MAIN_PANEL_SIZE, so it has exactly two slots: PuzzleScreen at index 0 and
    /// MainScreen at index 1.
    /// </summary>
    private GameObject[] m_screen_game_objects = new GameObject[(int)PanelScreenTypes.MAIN_PANEL_SIZE];
    /// <summary>
    /// These static accessors read s_instance directly rather than through Instance, so they throw
    /// a NullReferenceException if used before Awake or Instance has set it.
    /// </summary>
    public static GameObject PanelsRoot { get { return s_instance.m_screens_root; } }

    [SerializeField]
    private GameObject m_background_anchor;
    public static GameObject MainBackgroundAnchor { get { return s_instance.m_background_anchor; } }
    
    [SerializeField]
    private float m_platinum_retry_time;
    public float PlatinumRetryTime { get { return m_platinum_retry_time; } }
    
    // Current core and sub ui mode screens
    private PanelScreenTypes m_current_core_screen = PanelScreenTypes.None;
    private PanelScreenTypes m_current_sub_screen = PanelScreenTypes.None;
    
    // MainMenu screen object
    private MainScreen m_main_screen;
    public static MainScreen MainScreen { get { return s_instance.m_main_screen; } }
    
    // SolutionUIManager object used to control accessing the main game controls
    private SolutionUIManager m_solution_ui_manager;
    
    // Actions
    public System.Action hardware_button_pressed_event = null;
    /// <summary>
    /// Raised from on_panel_enabled only when the tracked core screen actually changes; late_init
    /// subscribes handle_background_rotating to it.
    /// </summary>
    public static event System.Action<PanelScreenTypes> s_switch_main_panels_event;
    public static event System.Action<PanelScreenTypes> s_sub_screen_activated_event;
    public static event System.Action<PanelScreenTypes> s_sub_screen_deactivated_event;
    /// <summary>
    /// Passes (current core, current sub) each time the tracked sub screen changes, including when
    /// it drops back to None as the sub screen is hidden.
    /// </summary>
    public static event System.Action<PanelScreenTypes, PanelScreenTypes> s_core_screen_and_sub_screen_when_sub_screen_changes_event;
    public static event System.Action s_switch_to_main_menu_event;
    private AutomaticRotation m_rotating_background = null;
    /// <summary>
    /// Set by late_init and by handle_background_rotating, and static so other code can read it
    /// without the instance.
    /// </summary>
    public static bool ShouldBackgroundRotate { get; private set; }
    #endregion

    #region singleton accessors
    private static GameUIManager s_instance = null;
    
    public static GameUIManager Instance {
        get {
            if (s_instance == null) {
                // Fallback for callers that run before Awake; it needs an active GameObject named
                // exactly "GameUIManager" that carries this component.
                s_instance = GameObject.Find("GameUIManager").GetComponent<GameUIManager>();
            }
            return s_instance;
        }
    }
    #endregion

    #region initialization
    /// <summary>
    /// Subscribing here rather than in late_init means panels enabled during startup are already
    /// tracked by on_panel_enabled.
    /// </summary>
    void Awake() {
        s_instance = this;
        GameUIPanel.s_panel_enabled += new System.Action<PanelScreenTypes, bool>(on_panel_enabled);
        GameUIPanel.s_panel_disabled += new System.Action<PanelScreenTypes, bool>(on_panel_disabled);
    }

    /// <summary>
    /// Must run after Awake and once SolutionUIManager is available, because the back button and
    /// core-screen switches use m_solution_ui_manager.
    /// </summary>
    public void late_init() {
        m_solution_ui_manager = SolutionUIManager.Instance;

        // Instanitate the Main screen and save the gameobject
        m_main_screen = UnityHelper.instantiate_singleton<MainScreen>(
                            UIPrefabReferences.MainScreen,
                            string.Empty,
                            5);
        // The main screen must be registered before switch_to_core_screen below, which does
        // nothing when the target's array slot is empty.
        register_display_object(m_main_screen.gameObject, GameUIManager.PanelScreenTypes.MainScreen, false);
        m_main_screen.init();

        // Instantiate the debug menu
        if (Debug.isDebugBuild) {
            m_debug_menu = UnityHelper.instantiate_singleton<DebugMenu>(
                                UIPrefabReferences.DebugMenu,
                                string.Empty,
                                5);
            // Registered with None, so it is parented under the screens root but tracked as
            // neither a core nor a sub screen, and the back button never closes it.
            register_display_object(m_debug_menu.gameObject, PanelScreenTypes.None, false);
        }

        // switch to the proper screen
        if (TutorialManager.need_to_show_tutorial(TutorialManager.TutorialTipCategories.PuzzlesAndClues) &&
            TutorialManager.Instance != null) {
            // When the puzzles-and-clues tutorial is pending, the game starts straight in the
            // first puzzle group's puzzle screen with the background not rotating.
            PuzzleGroupManager.Instance.switch_to_puzzle_group(0);
            switch_to_core_screen(GameUIManager.PanelScreenTypes.PuzzleScreen);
            ShouldBackgroundRotate = false;
        }
        else {
            // Passing false for reset_timer skips the solution idle-timer reset for this initial
            // switch.
            switch_to_core_screen(GameUIManager.PanelScreenTypes.MainScreen, false);
            ShouldBackgroundRotate = true;
            // handle_background_rotating is only subscribed to the switch event afterwards, so it
            // is called directly here for the starting screen.
            handle_background_rotating(PanelScreenTypes.MainScreen);
        }

        s_switch_main_panels_event += new System.Action<PanelScreenTypes>(handle_background_rotating);

        ThemeManager.register_background_anchor(m_background_anchor);

        SoundManager.SuppressSounds = false;
    }
    
    /// <summary>
    /// Null objects are ignored. PuzzleScreen and MainScreen overwrite their array slot, so
    /// registering a second object of the same core type replaces the first. Other non-None types
    /// are appended to the sub-screen list with no duplicate check. None only parents the object.
    /// set_inactive hides the object after parenting.
    /// </summary>
    public void register_display_object(GameObject display_object, PanelScreenTypes screen_type = PanelScreenTypes.None, bool set_inactive = false) {
        if(display_object != null) {
            UnityHelper.add_child_to_parent(display_object, m_screens_root);
            if(screen_type == PanelScreenTypes.PuzzleScreen || screen_type == PanelScreenTypes.MainScreen) {
                m_screen_game_objects[(int)screen_type] = display_object;
            }
            else if(screen_type != PanelScreenTypes.None) {
                m_sub_screen_gameobjects.Add(display_object);
            }

            if (set_inactive) {
                display_object.SetActive(false);
            }
        }
    }
    #endregion
    
    #region updates
    /// <summary>
    /// The idle timer advances only on frames where the main screen is active in the hierarchy.
    /// </summary>
    void Update() {
        // manage idle timer
        if (m_main_screen != null && m_main_screen.gameObject.activeInHierarchy) {
            m_main_screen.update_idle_timer();
        }
    }
    #endregion
    
    #region button handlers
    /// <summary>
    /// The back button works down a priority chain: first any popup, tutorial, sub screen or hint
    /// via try_close_misc_popup; then on the main screen it toggles the exit screen; then on the
    /// puzzle screen it shows the platinum exit popup or returns to the main screen. The sound
    /// defaults to close, switches to open when something is opened, and plays even when no branch
    /// acted.
    /// </summary>
    public void hardware_button_pressed() {
        SoundItem.SoundEnum sound_to_play = SoundItem.SoundEnum.BUTTON_CLOSE;
        
        // check to see if any popup is open
        if (try_close_misc_popup()) {
        }
        
        // check main panel
        else if (m_main_screen.gameObject.activeInHierarchy) {
            sound_to_play = SoundItem.SoundEnum.BUTTON_OPEN;
            toggle_exit_screen();
        }
        // check puzzle screen
        else if(m_solution_ui_manager.gameObject.activeInHierarchy && m_solution_ui_manager.AreAllAnchorsInitialized) {
            if (PuzzleGroupManager.Instance.IsCurrentPuzzleGroupPlatinum) {
                PopupPlatinumExit popup = PopupUIManager.Instance.get_popup(PopupBase.PopupType.PlatinumModeExit) as PopupPlatinumExit;
                if (popup != null) {
                    sound_to_play = SoundItem.SoundEnum.BUTTON_OPEN;
                    popup.show();
                }
            }
            else {
                switch_to_core_screen(PanelScreenTypes.MainScreen);
            }
        }
        
        SoundManager.play_sound_static(sound_to_play, 0);
    }
    #endregion
    
    #region exit screen
    ExitScreen m_exit_screen;
    
    /// <summary>
    /// Loads the exit screen or toggles its visibility
    /// </summary>
    public bool toggle_exit_screen() {
        // The first call creates the screen, registers it as ExitSubScreen and leaves it active;
        // later calls flip its active state. The return value is the visibility after the call,
        // which try_close_misc_popup uses to drive the tutorial effects.
        if (m_exit_screen == null) {
            m_exit_screen = UnityHelper.instantiate_singleton<ExitScreen>(
                            UIPrefabReferences.ExitScreen,
                            string.Empty,
                            5);
            register_display_object(m_exit_screen.gameObject, PanelScreenTypes.ExitSubScreen, false);
            m_exit_screen.init();
        }
        else {
            m_exit_screen.gameObject.SetActive(!m_exit_screen.gameObject.activeInHierarchy);
        }
        return m_exit_screen.gameObject.activeInHierarchy;
    }
    #endregion
    
    #region core screen and sub screen
    /// <summary>
    /// Returns true if any gameobject in the sub screen list are active
    /// </summary>
    /// <returns></returns>
    public bool is_a_sub_screen_showing() {
        // Destroyed entries compare equal to null under Unity's rules and are skipped rather than
        // removed.
        for(int i=0; i<m_sub_screen_gameobjects.Count;i++) {
            if(m_sub_screen_gameobjects[i] != null && m_sub_screen_gameobjects[i].activeInHierarchy) {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Try to close a tutorial or other popup
    /// </summary>
    private bool try_close_misc_popup() {
        // check for tutorial tip
        if (TutorialManager.Instance.is_tutorial_showing()) {
            // if not able to dismiss tutorial, toggle visibility of it and our exit screen
            if (!TutorialManager.Instance.dismiss_tutorial()) {
                // The tutorial effects are turned on only when the exit screen ends up hidden, so
                // the two alternate. The method reports the press as handled either way.
                TutorialManager.Instance.toggle_tutorial_fx(!toggle_exit_screen());
            }
            return true;
        }

        // check for any external popups
        if (PopupUIManager.Instance.dismiss_top_popup()) {
            return true;
        }

        // subscreens
        for (int i = 0; i < m_sub_screen_gameobjects.Count; i++) {
            // Only the first active sub screen in registration order is closed per press, so
            // several open sub screens need several presses.
            if (m_sub_screen_gameobjects[i] != null && m_sub_screen_gameobjects[i].activeInHierarchy) {
                PuzzleGroupStyleSelector.show_pages(true);
                NGUITools.SetActive(m_sub_screen_gameobjects[i], false);
                return true;
            }
        }

        // The hint and enlarged-texture checks apply only while away from the main screen.
        if (!m_main_screen.gameObject.activeInHierarchy) {
            // hint
            if(HintManager.Instance.try_close_misc_hint()) {
                return true;
            }

            // texture
            UIActionButton enlarged_button = PuzzleUIManager.Instance.current_enlarged_texture_button;
            if(enlarged_button != null) {
                PuzzleUIManager.Instance.texture_clicked_shrink(enlarged_button);
                return true;
            }
        }

        // if basically nothign else was open, fire of the api
        if(hardware_button_pressed_event != null) {
            // Last resort: an external subscriber consumes the press. Returning true makes
            // hardware_button_pressed play only the close sound and leave the screens alone.
            hardware_button_pressed_event();
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Does nothing unless screen_type passes the MathHelper.within range check against the core
    /// indices and its array slot holds a registered object.
    /// </summary>
    public void switch_to_core_screen(PanelScreenTypes screen_type, bool reset_timer = true) {
        if(MathHelper.within((int)screen_type, (int)PanelScreenTypes.PuzzleScreen,  (int)PanelScreenTypes.MAIN_PANEL_SIZE)  && // only two main screens - Puzzle and MainMenu
           m_screen_game_objects[(int)screen_type] != null) {
            GameObject current_screen = null;
            // Looks for a different core screen that is currently active. For example, targeting
            // MainScreen (1) while the puzzle screen is active sets current_screen to the puzzle
            // object. If neither is active, current_screen stays null and the switch only enables
            // the target.
            for(int i=0; i<(int)PanelScreenTypes.MAIN_PANEL_SIZE; i++) {
                if(i != (int)screen_type && m_screen_game_objects[i] != null && m_screen_game_objects[i].activeInHierarchy) {
                    current_screen = m_screen_game_objects[i];
                    break;
                }
            }
            // switch
            if(current_screen != m_screen_game_objects[(int)screen_type]) {

                // The solution idle timer is reset only for non-puzzle targets, which here means
                // MainScreen, and only when reset_timer is true.
                if(reset_timer && screen_type != PanelScreenTypes.PuzzleScreen) {
                    m_solution_ui_manager.reset_idle_timer();
                }

                switch_screen_gameobjects(current_screen, m_screen_game_objects[(int)screen_type]);
            }
            // refresh the debug screen, but make sure it isnt null
            if(m_debug_menu != null) {
                m_debug_menu.refresh();
            }
        }
    }
    
    /// <summary>
    /// Enables the target before hiding the old screen. Identical arguments, including both null,
    /// do nothing.
    /// </summary>
    public static void switch_screen_gameobjects(GameObject from, GameObject to) {
        // if these are the same, nothing to do
        if(to == from) {
            return;
        }

        // disable old and enable new, ignoring the GUITAG on the old gameobject which is toggled by whatever disabled or enabled it
        #pragma warning disable 0168
        if(to != null) {
            UnityHelper.set_active_ignoring_tag(to, GameUIManager.KEEP_OFF_TAG);
        }
        if(from != null) {
            NGUITools.SetActive(from, false);
        }
        #pragma warning restore 0168
    }
    #endregion
    
    #region cross mode helpers
    /// <summary>
    /// Called when a UIComponent is enabled
    /// </summary>
    private void on_panel_enabled(GameUIManager.PanelScreenTypes screen_that_was_enabled, bool is_subscreen) {
        // For sub screens, the change event fires only when the tracked sub screen differs, but
        // the activated event fires on every enable. For core screens, nothing fires when the same
        // screen is re-enabled; otherwise the switch event fires, followed by the main-menu event
        // when the new screen is MainScreen.
        if(is_subscreen) {
            if(m_current_sub_screen != screen_that_was_enabled) {
                m_current_sub_screen = screen_that_was_enabled;
                if(s_core_screen_and_sub_screen_when_sub_screen_changes_event != null) {
                    s_core_screen_and_sub_screen_when_sub_screen_changes_event(m_current_core_screen, m_current_sub_screen);
                }
            }
            if(s_sub_screen_activated_event != null) {
                s_sub_screen_activated_event(screen_that_was_enabled);
            }
        }
        else if(m_current_core_screen != screen_that_was_enabled) {
            m_current_core_screen = screen_that_was_enabled;
            if(s_switch_main_panels_event != null) {
                s_switch_main_panels_event(m_current_core_screen);
            }
            if(screen_that_was_enabled == GameUIManager.PanelScreenTypes.MainScreen && s_switch_to_main_menu_event != null) {
                s_switch_to_main_menu_event();
            }
        }
    }
    
    /// <summary>
    /// Called when a UIComponent is disabled
    /// </summary>
    private void on_panel_disabled(GameUIManager.PanelScreenTypes screen_that_was_disabled, bool is_subscreen) {
        #pragma warning disable 0168
        // The deactivated event fires for every sub screen that is disabled. The tracked sub
        // screen resets to None only when it is the one being disabled, so hiding an older sub
        // screen after another has taken over leaves tracking unchanged. Core-screen disables are
        // ignored, so m_current_core_screen keeps the last one enabled.
        if(is_subscreen) {
            if(s_sub_screen_deactivated_event != null) {
                s_sub_screen_deactivated_event(screen_that_was_disabled);
            }
            if(m_current_sub_screen == screen_that_was_disabled) {
                m_current_sub_screen = PanelScreenTypes.None;
                if(s_core_screen_and_sub_screen_when_sub_screen_changes_event != null) {
                    s_core_screen_and_sub_screen_when_sub_screen_changes_event(m_current_core_screen, m_current_sub_screen);
                }
            }
        }
        #pragma warning restore 0168
    }

    /// <summary>
    /// The AutomaticRotation component is looked up lazily under the background anchor and retried
    /// on each call until found. While none exists, ShouldBackgroundRotate is left unchanged.
    /// Rotation is on only for MainScreen.
    /// </summary>
    private void handle_background_rotating(PanelScreenTypes switched_to_this_screen) {
        if (m_rotating_background == null) {
            m_rotating_background = m_background_anchor.GetComponentInChildren<AutomaticRotation>();
        }
        if (m_rotating_background != null) {
            ShouldBackgroundRotate = switched_to_this_screen == PanelScreenTypes.MainScreen;
            m_rotating_background.Rotating = ShouldBackgroundRotate;
        }
    }
    #endregion
    
    #region errors
    public void show_no_internet_dialog() {
        show_error_message("Internet Connection Required");
    }

    /// <summary>
    /// Silently does nothing when PopupUIManager has no instance or the returned popup is not a
    /// PopupError.
    /// </summary>
    public void show_error_message (string error_message) {
        if (PopupUIManager.Instance != null) {
            PopupError popup = PopupUIManager.Instance.get_popup(PopupBase.PopupType.ErrorMessage) as PopupError;
            if (popup != null) {
                popup.show(error_message);
            }
        }
    }
    #endregion
    
    #region shop screen helpers
    /// <summary>
    /// Generic method to show theme item messages such as sale end, reward ended, or unlock this theme by video watching
    /// </summary>
    public void show_theme_message(string message, Theme theme, bool goto_theme_shop = false) {
        if (PopupUIManager.Instance != null) {
            PopupTheme popup = PopupUIManager.Instance.get_popup(PopupBase.PopupType.ThemeMessage) as PopupTheme;
            if (popup != null) {
                popup.show(message, theme, goto_theme_shop);
            }
        }
    }

    /// <summary>
    /// Just dismisses the Theme Item Message
    /// </summary>
    public void hide_theme_message() {
        // Fetches the same ThemeMessage popup that show_theme_message uses and dismisses it, with
        // the same null guards.
        if (PopupUIManager.Instance != null) {
            PopupTheme popup = PopupUIManager.Instance.get_popup(PopupBase.PopupType.ThemeMessage) as PopupTheme;
            if (popup != null) {
                popup.dismiss();
            }
        }
    }

    public void show_sale_popup() {
        if (PopupUIManager.Instance != null) {
            PopupSale popup = PopupUIManager.Instance.get_popup(PopupBase.PopupType.Sale) as PopupSale;
            if (popup != null) {
                popup.show();
            }
        }
    }

    /// <summary>
    /// Generic method to check internet and show tapjoy
    /// </summary>
    public void show_tapjoy_offerwall() {
        // Without network reachability the error dialog is shown instead of the offer wall.
        if(!is_internet_available()) {
            show_no_internet_dialog();
        }
        else {
            if (TapjoyManager.Instance != null) {
                TapjoyManager.Instance.show_tapjoy_offerwall();
            }
        }
    }
    
    public bool is_internet_available() {
        // Unity's reachability only reports whether a carrier or local network is available, so
        // true does not guarantee that a server can be reached.
        return Application.internetReachability !=  NetworkReachability.NotReachable;
    }

    /// <summary>
    /// Loads the shop screen if it is not loaded yet
    /// </summary>
    ShopScreen m_shop_screen;
    ThemeScreen m_theme_screen;
    /// <summary>
    /// ThemeScreen is a component on the shop screen's own object, and both are initialized only
    /// once. open_shop and add_external_iap_button rely on this call to leave m_shop_screen
    /// non-null.
    /// </summary>
    private void intialize_shop_screen() {
        if (m_shop_screen == null) {
            m_shop_screen = UnityHelper.instantiate_singleton<ShopScreen>(UIPrefabReferences.ShopScreen, string.Empty, 5);

            // get theme ui object
            m_theme_screen = this.m_shop_screen.gameObject.GetComponent<ThemeScreen>();

            register_display_object(m_shop_screen.gameObject, PanelScreenTypes.ShopSubScreen, false);

            m_shop_screen.init();
            m_theme_screen.init();
        }
    }

    /// <summary>
    /// The shop is created if needed before the page is chosen. A page value outside the three
    /// cases only creates the shop.
    /// </summary>
    public void open_shop(ShopScreen.ShopPage page = ShopScreen.ShopPage.Coins) {
        intialize_shop_screen();
        switch (page) {
            case ShopScreen.ShopPage.Coins:
                m_shop_screen.show_coins_display();
                break;
            case ShopScreen.ShopPage.Specials:
                m_shop_screen.show_specials_display();
                break;
            case ShopScreen.ShopPage.Themes:
                m_shop_screen.show_themes_display();
                break;
        }
    }

    public void refresh_theme_screen() {
        if (m_theme_screen != null) {
            m_theme_screen.refresh();
        }
    }
    #endregion

    #region settings screen
    SettingsScreen m_settings_screen;
    public void open_settings() {
        // Unlike the other screens, init runs here before registration. Every call then activates
        // the screen through NGUITools, even when it is already open.
        if (m_settings_screen == null) {
            m_settings_screen = UnityHelper.instantiate_singleton<SettingsScreen>(UIPrefabReferences.SettingsScreen, string.Empty, 5);
            m_settings_screen.init();
            register_display_object(m_settings_screen.gameObject, PanelScreenTypes.SettingsSubScreen, false);
        }
        NGUITools.SetActive(m_settings_screen.gameObject, true);
    }
    #endregion
    
    #region iap
    /// <summary>
    /// Generic method to add an externa purchase button to be used for a sale
    /// </summary>
    public void add_external_iap_button(UIExternalIAPButton button, bool close_shop_after = false) {
        // Creates the shop screen if needed, so buttons can be added before the shop is ever
        // opened. close_shop_after dismisses the shop right after adding.
        this.intialize_shop_screen();
        PurchaseUX ux = m_shop_screen.get_purchase_ux();
        if(ux != null) {
            ux.add_external_iap_button(button);
        }
        if(close_shop_after) {
            m_shop_screen.dismiss();
        }
    }

    public void refresh_shop_iap_buttons() {
        // Does nothing until the shop screen has been created.
        if (m_shop_screen != null) {
            m_shop_screen.refresh_iap_buttons();
        }
    }
    #endregion
}
