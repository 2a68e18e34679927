/*
 * Sets up the main screen's buttons and routes puzzle group clicks. init hides the free coins,
 * remove ads and more games buttons depending on platform, case study and purchases, then
 * subscribes PuzzleGroupManager handlers and the idle-timer reset to four click events.
 * puzzle_group_button_clicked picks one outcome per click: a download popup, a switch to the
 * puzzle screen that raises a load event, or a locked event. The platinum events fire only for
 * complete groups once platinum is unlocked. Before init runs the events are null, so an allowed
 * click switches screens but loads nothing.
 */
using UnityEngine;
using System;

/// <summary>
/// Main screen: wires puzzle group buttons to PuzzleGroupManager and tracks idle time.
/// </summary>
public class MainScreen : MonoBehaviour
{
    [SerializeField]
    private PuzzleGroupUIParent[] m_puzzle_group_ui_parents = null;

    [SerializeField]
    private UILabel m_coin_counter = null;

    [SerializeField]
    private UILabel m_platinum_record_counter = null;

    [SerializeField]
    private GameObject m_free_coins_button_parent = null;

    [SerializeField]
    private GameObject m_more_games_button = null;

    [SerializeField]
    private GameObject m_remove_ads_button = null;

    [SerializeField]
    private PuzzleGroupStyleSelector m_puzzle_group_style_selector = null;  

    /// <summary>
    /// The load events carry the clicked button's IntValue as the group index; the locked events
    /// get the same index when can_click_button refuses the click.
    /// </summary>
    public event System.Action<int> m_load_puzzle_group_button_clicked;
    public event System.Action<int> m_locked_group_button_clicked;
    public event System.Action<int> m_platinum_load_puzzle_group_button_clicked;
    public event System.Action<int> m_platinum_locked_group_button_clicked;

    /// <summary>
    /// Counts seconds only while update_idle_timer is being called; only the two load events reset
    /// it, so locked clicks and download popups leave it running.
    /// </summary>
    public float IdleTime {get; private set;}
  
    public PuzzleGroupStyleSelector PuzzleGroupStyleSelector 
    {
        get
        {
            return m_puzzle_group_style_selector;
        }
    }

	/// <summary>
	/// Call once: each call adds the handlers again, so one click would switch groups more than
	/// once.
	/// </summary>
	public void init()
	{
        if (Platforms.IsAmazon && m_free_coins_button_parent != null)
        {
            Destroy(m_free_coins_button_parent);
        }

		// Each group parent gets this screen before the events are subscribed.
		for (int i = 0; i < m_puzzle_group_ui_parents.Length; i++)
		{
			m_puzzle_group_ui_parents[i].init(this);
		}

		m_load_puzzle_group_button_clicked	+= PuzzleGroupManager.Instance.switch_to_puzzle_group;
        m_load_puzzle_group_button_clicked  += reset_idle_timer;
        m_locked_group_button_clicked		+= PuzzleGroupManager.Instance.puzzle_group_click_failed;
        m_platinum_load_puzzle_group_button_clicked += PuzzleGroupManager.Instance.switch_to_puzzle_group;
        m_platinum_load_puzzle_group_button_clicked += reset_idle_timer;
        m_platinum_locked_group_button_clicked += PuzzleGroupManager.Instance.puzzle_group_click_failed_platinum;

        // Runs on every init call while platinum is unlocked, so the platinum tutorial is
        // requested each time.
        if (PuzzleGroupManager.PuzzleGroupsUntilPlatinum <= 0)
        {
            PopupUIManager.Instance.show_tutorial_popup(TutorialManager.TutorialTipCategories.PlatinumRecords);
        }

        // Registers both counters with the HUD manager under their element types.
        HUDUIManager.Instance.register_hud_element(m_coin_counter, HUDUIManager.HudElements.Currency);
        HUDUIManager.Instance.register_hud_element(m_platinum_record_counter, HUDUIManager.HudElements.PlatinumRecords);

        Case removeAdsButtonCase = CaseStudyManager.get_current_case_study_case("RemoveAdsButton");
        // A missing case study hides the button; so do a "hide" parameter or either purchase.
        if (removeAdsButtonCase == null ||
            removeAdsButtonCase.m_parameter_name.Contains("hide") ||
            IAPOfferNewBuyer.HasPurchased ||
            IAPOfferRemoveAds.HasPurchased)
        {
            Destroy(m_remove_ads_button);
            // Nulled so destroy_monetary_hud_buttons does not destroy it again.
            m_remove_ads_button = null;
        }

        // Uses the same hide rules as the remove ads button, checked against its own case study
        // entry.
        Case moreGamesButtonCase = CaseStudyManager.get_current_case_study_case("MoreGamesButton");
        if (moreGamesButtonCase == null ||
            moreGamesButtonCase.m_parameter_name.Contains("hide") ||
            IAPOfferNewBuyer.HasPurchased ||
            IAPOfferRemoveAds.HasPurchased)
        {
            Destroy(m_more_games_button);
            m_more_games_button = null;
        }
	}

	public void puzzle_group_button_clicked(UIActionButton button_script)
	{
		// button_script must be a UIPuzzleGroupSelectButton; the as cast yields null otherwise and
		// the next line throws.
		var button			= button_script as UIPuzzleGroupSelectButton;
		var group_clicked	= button.PuzzleGroup;
		int index_clicked	= button.IntValue;

        // Set before any branch, so it is updated even when the click ends in a download popup or
        // a locked event.
        PuzzleGroupManager.LoadingSpecialGroup = button.IsSpecialPuzzleGroup;
	
        // When platinum is unlocked, complete groups take the platinum path; groups that are not
        // complete fall through to the normal path below.
        if (PuzzleGroupManager.PuzzleGroupsUntilPlatinum <= 0 && group_clicked.IsPuzzleGroupComplete)
        {
            // Groups not bundled and not cached must be downloaded before the screen can switch.
            if (group_clicked.IsIncludedInGamePackage == false &&
                group_clicked.IsCachedOnDiskOrMemory == false)
            {
                PuzzleGroupManager.Instance.show_download_group_popup(index_clicked, group_clicked.IsSpecialPack);
            }
            else if (button.can_click_button())
            {
                // The screen switches before the handlers run, so the group loads while the puzzle
                // screen is showing.
                GameUIManager.Instance.switch_to_core_screen(GameUIManager.PanelScreenTypes.PuzzleScreen);
                if (m_platinum_load_puzzle_group_button_clicked != null)
                {
                    m_platinum_load_puzzle_group_button_clicked(index_clicked);
                }		   
            }
            else 
            {
                if (m_platinum_locked_group_button_clicked != null)
                {
                    m_platinum_locked_group_button_clicked(index_clicked);
                }
            }
        }
        else if (group_clicked.IsIncludedInGamePackage == false &&
            group_clicked.IsCachedOnDiskOrMemory == false)
        {
            PuzzleGroupManager.Instance.show_download_group_popup(index_clicked, group_clicked.IsSpecialPack);
        }
        else if (button.can_click_button())
        {
            GameUIManager.Instance.switch_to_core_screen(GameUIManager.PanelScreenTypes.PuzzleScreen);
            if (m_load_puzzle_group_button_clicked != null) 
            {
                m_load_puzzle_group_button_clicked(index_clicked);
            }		   
        }
        else if (m_locked_group_button_clicked != null)
        {
            m_locked_group_button_clicked(index_clicked);
        }
	}

    public void update_idle_timer()
    {
        // Adds the last frame's duration; for example, 60 calls at 60 frames per second add about
        // one second.
        IdleTime += Time.deltaTime;
    }

    /// <summary>
    /// The unused parameter matches Action&lt;int&gt; so this method can be subscribed to the click
    /// events.
    /// </summary>
    private void reset_idle_timer(int unused_int = 0)
    {
        IdleTime = 0f;
    }

    private void open_coin_shop()
    {
        GameUIManager.Instance.open_shop(ShopScreen.ShopPage.Coins);
    }

    private void open_theme_shop()
    {
        // Theme shop is blocked until platinum unlocks; the player gets a tutorial tip instead.
        if (PuzzleGroupManager.PuzzleGroupsUntilPlatinum > 0) 
        {
            // Returns here, so the theme shop is never opened while any groups remain before
            // platinum.
            TutorialManager.Instance.play_next_tutorial_tip_in_set(TutorialManager.TutorialTipCategories.PlatinumNotUnlocked);
            return;
        }

        GameUIManager.Instance.open_shop(ShopScreen.ShopPage.Themes);
    }

    private void open_shop_button()
    {
        // Hides the style selector pages before the shop opens; the shop starts on Themes when a
        // theme is available and on Coins otherwise.
        PuzzleGroupStyleSelector.show_pages(false);
        GameUIManager.Instance.open_shop(ThemeManager.is_theme_available() ? ShopScreen.ShopPage.Themes : ShopScreen.ShopPage.Coins);
    }

    private void open_settings()
    {
        GameUIManager.Instance.open_settings();
    }

    private void open_playhaven()
    {
        // The coroutine runs on this component, so it stops if this object is disabled or
        // destroyed.
        StartCoroutine(AdSystem4Pics.show_more_games_interstitial(AdSystem4Pics.InterstitialPlacement.MoreGamesMainHUD));
    }

    private void on_free_coins_button_click()
    {
        SongAdLogic.on_free_coins_button_click();
    }  

    /// <summary>
    /// Checks each field for null first, so calling this after init has already destroyed a button,
    /// or calling it twice, does nothing for that button.
    /// </summary>
    public void destroy_monetary_hud_buttons()
    {
        if (m_remove_ads_button != null)
        {
            Destroy(m_remove_ads_button);
            m_remove_ads_button = null;
        }

        if (m_more_games_button != null)
        {
            Destroy(m_more_games_button);
            m_more_games_button = null;
        }
    }
}
