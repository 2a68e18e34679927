/*
 * Shows one puzzle group as a selectable button. init binds the button to a group index, gets the
 * group and its name from PuzzleGroupManager, and sets the completed, platinum, locked and
 * download-arrow banners from that group's state. Groups that are not in the game package listen
 * on the static asset-bundle events. When their download starts, the button creates a progress
 * display fed by the group's progress event and hides the arrow and lock visuals; when it
 * finishes, the button tears down or resets that display and restores them. Each banner is shown
 * or hidden together with an "Untagged" or "Keep Off" tag through UnityHelper.set_active_and_tag.
 */
using UnityEngine;
using System;

/// <summary>
/// UI script for the puzzle group selection button.
/// </summary>
public class UIPuzzleGroupSelectButton : UIActionButtonWithInt
{
    /// <summary>
    /// Set by init from the group index; the banner methods and listeners read it, so they need
    /// init to have run first.
    /// </summary>
    public PuzzleGroup PuzzleGroup { get; protected set; }
    public bool IsSpecialPuzzleGroup { get; protected set; }    
    /// <summary>
    /// Holds m_locked_timer only while the group's locked timer is active, as
    /// set_show_locked_banner assigns it; the download listeners hide it and show it again.
    /// </summary>
    public UILockedTimer GroupLockedTimer { get; set; }

    [SerializeField]private UIDownloadProgress m_download_progress_prefab = null;
    /// <summary>
    /// Created from the prefab on the first download start for this group. After a failed download
    /// it is kept but hidden, so a retry reuses it. It is destroyed after a successful download or
    /// on re-init.
    /// </summary>
    private UIDownloadProgress m_download_progress_display = null;

    [SerializeField]protected UISprite m_progress_bar = null;
    [SerializeField]protected UILabel m_progress_bar_label = null;
    [SerializeField]protected GameObject m_progress_bar_parent = null;
    
    [SerializeField]protected UIPulsatingObject m_pulser = null;

    [SerializeField]protected GameObject m_bouncing_arrow_display = null;

    [SerializeField]protected GameObject m_completed_ribbon = null;
    [SerializeField]protected GameObject m_locked_ribbon = null;
    [SerializeField]protected UILockedTimer m_locked_timer = null;
    [SerializeField]protected UILabel m_platinum_ribbon_label = null;    

    public GameObject GroupLockedRibbon
    {
        get { return m_locked_ribbon; }
        set { m_locked_ribbon = value; }
    }

    public GameObject ProgressBarParent {
        get;
        set;
    }

    /// <summary>
    /// init sets this to PuzzleGroupManager.Instance.is_group_available, which is called with the
    /// group index; it stays null until init runs.
    /// </summary>
    protected System.Func<int, bool> m_can_click_button = null;

    private void Start()
    {
        if (m_pulser != null)
        {
            m_pulser.set_initial_values();
        }
    }

    private void OnDestroy()
    {
        // Both events are static and hold a reference to this button, so the handlers are removed
        // here; otherwise a destroyed button would still be called on every group download.
        PuzzleGroup.s_started_loading_asset_bundle_event -= puzzle_group_download_started_listener;
        PuzzleGroup.s_finished_loading_asset_bundle_event -= puzzle_group_download_finished_listener;
    }

    public virtual void init(Action<UIActionButton> button_pressed_event, int group_index)
    {
        m_button_clicked_event = button_pressed_event;
        this.IntValue = group_index;

        m_can_click_button = PuzzleGroupManager.Instance.is_group_available;
        this.LabelText = PuzzleGroupManager.Instance.get_puzzle_group_name(group_index);
        // Kept so that a download display from an earlier init can have its progress handler
        // removed from the group it was attached to, not the new one.
        PuzzleGroup previous_puzzle_group = this.PuzzleGroup;
        this.PuzzleGroup = PuzzleGroupManager.Instance.get_puzzle_group(group_index);

        // The platinum banner reads the ribbon's activeSelf as set by the completion check, so
        // these two calls must stay in this order.
        set_show_completed_banner();
        set_show_completed_platinum_banner();

        set_show_locked_banner();

        set_show_download_information_banner(true);

        if (PuzzleGroup.IsIncludedInGamePackage == false)
        {
            // Static event, so each button that is not a special group hears every group's
            // download and filters by reference in the listener; removed first so a re-init
            // subscribes once.
            PuzzleGroup.s_started_loading_asset_bundle_event -= puzzle_group_download_started_listener;
            PuzzleGroup.s_started_loading_asset_bundle_event += puzzle_group_download_started_listener;
        }

        // A display left from a previous group's download is torn down here so it stops showing
        // and receiving that group's progress.
        if (m_download_progress_display != null)
        {
            PuzzleGroup.s_finished_loading_asset_bundle_event -= puzzle_group_download_finished_listener;
            previous_puzzle_group.m_update_download_progress_event -= m_download_progress_display.update_progress_amount;
            GameObject.Destroy(m_download_progress_display.gameObject);
            m_download_progress_display = null;

            this.IsSpecialPuzzleGroup = false;
        }
    }

    public float ProgressFillAmount
    {
        get
        {
            // Reads 0 when no progress sprite is assigned.
            return (m_progress_bar != null) ? m_progress_bar.fillAmount : 0.0f;
        }

        set
        {
            if (m_progress_bar != null)
            {
                m_progress_bar.fillAmount = value;
            }

            if (m_progress_bar_label != null)
            {
                // Prints at least two digits, rounded: 0.456 becomes 45.6 and shows "46%", 0.05
                // shows "05%", and 1.0 shows "100%".
                m_progress_bar_label.text = (value * 100.0f).ToString("00") + "%";
            }
        }
    }

    public bool ProgressBarActive
    {
        get
        {
            // The tag, not the active flag, records whether the bar should show, so the value
            // holds even while the button is inactive.
            return m_progress_bar_parent.tag == "Untagged";
        }

        set
        {
            if (value == true)
            {
                m_progress_bar_parent.tag = "Untagged";
                // The bar only turns on if this button is active in the hierarchy, but the
                // "Untagged" tag still marks it as meant to show.
                NGUITools.SetActive(m_progress_bar_parent, this.gameObject.activeInHierarchy);                
            }
            else
            {
                m_progress_bar_parent.tag = "Keep Off";
                NGUITools.SetActive(m_progress_bar_parent, false);
            }            
        }
    }

    public void set_pulsating(bool is_enabled)
    {
        if (m_pulser != null)
        {
            m_pulser.enabled = is_enabled;
        }        
    }

    public bool can_click_button()
    {
        if (m_can_click_button != null)
        {
            // Asks the manager whether this button's group index is available; returns true only
            // when no check is set, which is before init.
            return m_can_click_button(this.IntValue);
        }

        return true;
    }

    /// <summary>
    /// The completed ribbon shows only while PuzzleGroupsUntilPlatinum is above zero and the group
    /// is complete; the platinum check that follows can still turn it on.
    /// </summary>
    public void set_show_completed_banner()
    {
        // is this group completed?
        UnityHelper.set_active_and_tag(m_completed_ribbon, PuzzleGroupManager.PuzzleGroupsUntilPlatinum > 0 && this.PuzzleGroup.IsPuzzleGroupComplete, "Untagged", "Keep Off");
    }

    public virtual void set_show_completed_platinum_banner()
    {
        // is this group platinum in any way? (a ribbon the completion check showed stays)
        UnityHelper.set_active_and_tag(m_completed_ribbon, m_completed_ribbon.activeSelf || this.PuzzleGroup.CurrentPlatinumRecords > 0, "Untagged", "Keep Off");

        if (m_platinum_ribbon_label != null && this.PuzzleGroup.CurrentPlatinumRecords > 0)
        {
            // The mapping is indexed by the record count and read only when that count is above
            // zero; for example, 2 records reads entry 2.
            m_platinum_ribbon_label.text = PuzzleGroup.PLATINUM_RECORDS_TO_STRING_MAPPING[this.PuzzleGroup.CurrentPlatinumRecords];
        }
    }

    public void set_show_locked_banner()
    {
        // Locked timer is reset to this group's current locked status (always start at this group's current status, then if the
        // group timer has ticked down past the unlock mark, the group will be unlocked)
        if (m_locked_timer != null)
        {
            // The timer shows only while the group's locked timer runs, but LockedPuzzleGroup is
            // always assigned so the timer tracks this group.
            UnityHelper.set_active_and_tag(m_locked_timer.gameObject, this.PuzzleGroup.IsLockedTimerActive, "Untagged", "Keep Off");

            m_locked_timer.LockedPuzzleGroup = this.PuzzleGroup;
            this.GroupLockedTimer = this.PuzzleGroup.IsLockedTimerActive ? m_locked_timer : null;
        }

        // Whether or not this group is locked and not timer-based
        if (m_locked_ribbon != null)
        {
            // The plain locked ribbon shows for a locked group only when no timer is running, so
            // the timer and the ribbon never show together.
            UnityHelper.set_active_and_tag(m_locked_ribbon, this.PuzzleGroup.IsPuzzleGroupLocked && !this.PuzzleGroup.IsLockedTimerActive, "Untagged", "Keep Off");
        }

        // The normal group name
        if (m_label != null)
        {
            // The group name is hidden while the timer is showing, and the timer takes its place.
            UnityHelper.set_active_and_tag(m_label.gameObject, !this.PuzzleGroup.IsLockedTimerActive, "Untagged", "Keep Off");
        }
    }

    public void set_show_download_information_banner(bool show)
    {
        // The arrow shows only for groups that need a download and only when show is true; passing
        // false always hides it.
        UnityHelper.set_active_and_tag(m_bouncing_arrow_display, !this.PuzzleGroup.IsAvailableWithoutDownload && show, "Untagged", "Keep Off");
    }

    protected void puzzle_group_download_started_listener(PuzzleGroup puzzle_group)
    {
        // The event fires for every group's download, so each button acts only on its own group.
        if (puzzle_group == this.PuzzleGroup)
        {
            // The finish listener is subscribed only once a download for this group has started,
            // and it removes itself when that download ends.
            PuzzleGroup.s_finished_loading_asset_bundle_event += puzzle_group_download_finished_listener;
            if (m_download_progress_display == null)
            {
                UIDownloadProgress downloadProgress = Instantiate(m_download_progress_prefab) as UIDownloadProgress;
                UnityHelper.add_child_to_parent(downloadProgress.gameObject, this.gameObject, true);
                m_download_progress_display = downloadProgress;
            }            

            // Connect the download display event to the one for the puzzle group itself
            if (m_download_progress_display != null)
            {
                // The group's progress updates go straight to the display until the finish
                // listener unhooks them.
                puzzle_group.m_update_download_progress_event += m_download_progress_display.update_progress_amount;
                m_download_progress_display.gameObject.SetActive(true);
            }

            // Hide the arrow to save space (of note: it is only hidden during download because the download bar will show the progress to the user in a better way)
            set_show_download_information_banner(false);

            // Hide the normal locked stuff
            if (this.GroupLockedTimer != null)
            {
                this.GroupLockedTimer.gameObject.SetActive(false);
            }

            if (this.GroupLockedRibbon != null)
            {
                this.GroupLockedRibbon.SetActive(false);
            }

            // GroupLockedRibbon returns m_locked_ribbon, so the ribbon is already inactive; for
            // Moviez this also tags it "Keep Off".
            if (PuzzleMain.CurrentGame == PuzzleMain.CurrentGameType.Moviez)
            {
                if (m_locked_ribbon != null)
                {
                    UnityHelper.set_active_and_tag(m_locked_ribbon, false, "Untagged", "Keep Off");
                }
            }
        }
    }

    private void puzzle_group_download_finished_listener(PuzzleGroup puzzle_group, bool did_load_succeed)
    {
        if (puzzle_group == this.PuzzleGroup)
        {            
            PuzzleGroup.s_finished_loading_asset_bundle_event -= puzzle_group_download_finished_listener;
            // On success the display is unhooked and destroyed and the arrow stays hidden. On
            // failure the display is unhooked but only hidden, so the next start reuses it, and
            // the arrow returns.
            if (did_load_succeed)
            {
                // Remove the download progress display
                if (m_download_progress_display != null)
                {
                    puzzle_group.m_update_download_progress_event -= m_download_progress_display.update_progress_amount;

                    GameObject.Destroy(m_download_progress_display.gameObject);
                    m_download_progress_display = null;
                }

                // Hide the bouncing arrow, because the download is done
                set_show_download_information_banner(false);
            }
            else
            {
                // Reset the download progress display
                if (m_download_progress_display != null)
                {
                    puzzle_group.m_update_download_progress_event -= m_download_progress_display.update_progress_amount;
                    m_download_progress_display.gameObject.SetActive(false);
                }

                set_show_download_information_banner(true);
            }

            // Show the locked stuff, because we are done the download
            if (this.GroupLockedTimer != null)
            {
                this.GroupLockedTimer.gameObject.SetActive(true);
            }

            if (this.GroupLockedRibbon != null)
            {
                this.GroupLockedRibbon.SetActive(true);
            }

            if (m_locked_ribbon != null)
            {
                // The line above activates the ribbon unconditionally; this call corrects it to
                // the locked-with-no-timer rule, so it must run after that line.
                UnityHelper.set_active_and_tag(m_locked_ribbon, this.PuzzleGroup.IsPuzzleGroupLocked && !this.PuzzleGroup.IsLockedTimerActive, "Untagged", "Keep Off");
            }
        }
    }
}
