/*
 * Fills paged rows of special puzzle-group buttons and keeps them in step with puzzle progress.
 * SpecialPuzzleGroupUIParent sizes a snap-drag panel from SpecialPuzzleGroupsTotal and builds up
 * to NUMBER_OF_SPECIAL_PAGES pages from a prefab in a coroutine. Each row on a page is handed a
 * consecutive range of group indexes. Static progress, reset and completion events flow back
 * through the parent to the one row whose button owns the group. Page building can stop half way
 * when the object is deactivated, so m_init_finished and m_finished_creating_pages let OnEnable or
 * a server download restart it. Pages that already exist are kept.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpecialPuzzleGroupRowUI : PuzzleGroupRowUI {
	#region Variable
	[SerializeField] private GameObject[]				m_special_coming_soon_objects		= null;
	#endregion

	#region Method
	/// <summary>
	/// Slot i shows group start_index + i. A slot with a group gets its button and has its
	/// coming-soon object hidden. A slot with no group has its button hidden instead, so the
	/// coming-soon object stays as laid out.
	/// </summary>
	public override void init(Action<UIActionButton> button_pressed_event, int start_index) {
		for (int i = 0; i < m_puzzle_group_buttons.Length; ++i) {
			int index = start_index+i;
			PuzzleGroup puzzle_group = PuzzleGroupManager.Instance.get_puzzle_pack_group(index);
			if (puzzle_group != null) {
				m_puzzle_group_buttons[i].init(button_pressed_event, index);

				// The "Keep Off" tag passed here is the same one TurnOnObjectsWhenActivated passes
				// to UnityHelper.set_active_ignoring_tag.
				UnityHelper.set_active_and_tag(m_special_coming_soon_objects[i].gameObject, false, "Untagged", "Keep Off");
			}
			else {
				UnityHelper.set_active_and_tag(m_puzzle_group_buttons[i].gameObject, false, "Untagged", "Keep Off");
			}
		}

		if (m_unlock_particle_effect != null) {
			m_unlock_particle_effect.Clear();
		}

		// These are added on every call with no matching removal here, so a row that is
		// initialised twice gets each listener twice.
		PuzzleGroup.s_puzzle_group_unlocked += this.puzzle_group_unlocked_listener;
		PuzzleGroupManager.s_puzzle_group_completed_event += this.puzzle_group_completed_listener;
		PuzzleGroup.s_puzzle_group_timer_started += puzzle_group_timer_started_listener;
	}

	/// <summary>
	/// The parent calls this on each row in turn and stops at the first true. The matched button is
	/// cast to the special button type to get the progress overload that takes platinum mode with
	/// completed and total counts.
	/// </summary>
	public override bool try_update_puzzle_group(PuzzleGroup puzzle_group) {
		for (int i = 0; i < m_puzzle_group_buttons.Length; ++i) {
			if (m_puzzle_group_buttons[i].PuzzleGroup == puzzle_group) {
				UISpecialPuzzleGroupSelectButton button = m_puzzle_group_buttons[i] as UISpecialPuzzleGroupSelectButton;
				button.update_progress(puzzle_group.IsPlatinumMode, puzzle_group.NumberOfPuzzlesCompleted, puzzle_group.TotalNumberOfPuzzles);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Empty slots and buttons with no bound group are skipped.
	/// </summary>
	public override void set_show_completed_banners() {
		for (int i = 0; i < m_puzzle_group_buttons.Length; ++i) {
			if (m_puzzle_group_buttons[i] != null && m_puzzle_group_buttons[i].PuzzleGroup != null) {
				m_puzzle_group_buttons[i].set_show_completed_banner();
			}
		}
	}

	/// <summary>
	/// Runs when the parent's refresh_ui is called after the premium setlist purchase event, and
	/// redraws each bound button.
	/// </summary>
	public void refresh_ui() {
        for (int i = 0; i < m_puzzle_group_buttons.Length; ++i) {
			if (m_puzzle_group_buttons[i] != null && m_puzzle_group_buttons[i].PuzzleGroup != null) {
                UISpecialPuzzleGroupSelectButton button = m_puzzle_group_buttons[i] as UISpecialPuzzleGroupSelectButton;
                button.refresh_ui();
			}
		}
    }

	#endregion
}

public class SpecialPuzzleGroupUIParent : PuzzleGroupUIParent {
    #region Variable
    /// <summary>
    /// Hard cap on pages: the pages array has this length, and every page loop stops at whichever
    /// is smaller, this or NumTotalPages.
    /// </summary>
    protected const int                     NUMBER_OF_SPECIAL_PAGES = 3;

    [SerializeField] private UIPuzzlePage   m_special_page_prefab = null;

    private UISnapDragPanel                 m_special_ui_snap_drag_panel    = null;
    /// <summary>
    /// Slots stay null until special_create_page fills them, and every reader skips null slots.
    /// </summary>
    private UIPuzzlePage[]                  m_special_pages                 = new UIPuzzlePage[NUMBER_OF_SPECIAL_PAGES];

    #endregion

    #region Method
    /// <summary>
    /// Subscriptions and the style-selector registration happen once here. The object then
    /// deactivates itself, which in Unity stops the coroutine just started. Pages are then built by
    /// the coroutine that OnEnable restarts while m_finished_creating_pages is not set.
    /// </summary>
    public override void init(MainScreen main_screen_ref) {
		m_special_ui_snap_drag_panel    = gameObject.GetComponent<UISnapDragPanel>();

        // Page count rounds up, so a partly filled last page still counts. For example, 13 groups
        // at 6 per page give CeilToInt(2.17) = 3.
        m_special_ui_snap_drag_panel.NumTotalPages = Mathf.CeilToInt(PuzzleGroupManager.Instance.SpecialPuzzleGroupsTotal/(float)PUZZLE_GROUPS_PER_PAGE);

        DownloadManager4Pics.s_new_puzzle_groups_available_from_server_event += this.new_groups_need_to_be_added;

        if (this.gameObject.activeInHierarchy)
            StartCoroutine(special_create_puzzle_pages());

		m_init_finished = true;

        PuzzleGroupStyleSelector.add_parent(this);

        this.gameObject.SetActive(false);

		IAPOfferUnlockPremiumSetlists.s_purchase_completed_event += refresh_ui;
    }

    public IEnumerator special_create_puzzle_pages() {

        yield return new WaitForEndOfFrame();

		// These subscriptions are removed before they are added each time the coroutine runs, so
		// repeated runs keep one listener each.
		PuzzleGroupManager.s_puzzle_completed_event				-= special_puzzle_completed_or_updated_listener;
		PuzzleGroupManager.s_puzzle_completed_event				+= special_puzzle_completed_or_updated_listener;
		PuzzleGroup.s_puzzle_group_platinum_records_reset 			-= special_puzzle_completed_or_updated_listener;
		PuzzleGroup.s_puzzle_group_platinum_records_reset 			+= special_puzzle_completed_or_updated_listener;
		PuzzleGroup.s_puzzle_group_progress_reset 					-= special_puzzle_completed_or_updated_listener;
		PuzzleGroup.s_puzzle_group_progress_reset 					+= special_puzzle_completed_or_updated_listener;
        PuzzleGroupManager.s_puzzle_group_completed_and_popup_dismissed_event   -= special_puzzle_group_completed_and_popup_dismissed_listener;
        PuzzleGroupManager.s_puzzle_group_completed_and_popup_dismissed_event   += special_puzzle_group_completed_and_popup_dismissed_listener;

        // Only missing slots are created, so a rerun after new groups arrive adds just the new
        // pages. The half-second wait spreads page creation over time.
        for (int i=0; i < m_special_pages.Length && i < m_special_ui_snap_drag_panel.NumTotalPages; ++i) {
			if (m_special_pages[i] == null) {
				special_create_page(i);
				yield return new WaitForSeconds(.5f);
			}
		}

		//First, we assign the pages to the snap drag panel.
		m_special_ui_snap_drag_panel.m_page_reordered_event -= page_reordered_listener;
		m_special_ui_snap_drag_panel.m_page_reordered_event += page_reordered_listener;
		// The whole fixed-length array is handed over, including null slots past NumTotalPages.
		m_special_ui_snap_drag_panel.SnapDragPages = m_special_pages;

        UIDraggablePanel draggable_panel = this.gameObject.GetComponent<UIDraggablePanel>();

        //Then we re-enable the draggable panel component.
        if (draggable_panel)
            draggable_panel.enabled = true;

        // OnEnable reads this flag to decide whether the build must be restarted.
        m_finished_creating_pages = true;
    }

	/// <summary>
	/// If the prefab is unassigned the slot stays null, and the next coroutine run tries again.
	/// </summary>
	private void special_create_page(int i) {
		if (m_special_page_prefab != null) {
			m_special_pages[i] = (UIPuzzlePage)UnityEngine.Object.Instantiate(m_special_page_prefab);
			
			// Pages are laid side by side: page i sits i * PageOffset to the right of the prefab's
			// own position.
			m_special_pages[i].transform.localPosition = m_special_pages[i].transform.localPosition + Vector3.right*(i*m_special_ui_snap_drag_panel.PageOffset);
			m_special_pages[i].name = "UIPuzzlePage"+i;
			
			//And we need to attach the new page to the snap drag panel, so that the scaling, anchoring, clipping, and reordering work.
			UnityHelper.add_child_to_parent(m_special_pages[i].gameObject, this.gameObject, true);
			m_special_pages[i].PageNumber = i;
			for (int j=0; j < m_special_pages[i].PuzzleGroupRows.Length; ++j) {
				// Row start index = page * PUZZLE_GROUPS_PER_PAGE + row * PUZZLE_GROUPS_PER_ROW.
				// For example, with 9 per page and 3 per row, page 1 row 2 starts at 9 + 6 = 15.
				m_special_pages[i].PuzzleGroupRows[j].init(m_main_screen_reference.puzzle_group_button_clicked, (i*PUZZLE_GROUPS_PER_PAGE)+(j*PUZZLE_GROUPS_PER_ROW));
			}
		}
	}

	/// <summary>
	/// Used for puzzle completion and for both kinds of reset. Only the first row that owns the
	/// group is updated and given banners, and the search then stops.
	/// </summary>
	private void special_puzzle_completed_or_updated_listener(PuzzleGroup puzzle_group) {
		if (puzzle_group != null) {
			for (int i=0; i < m_special_pages.Length && i < m_special_ui_snap_drag_panel.NumTotalPages; ++i) {
				// A page below NumTotalPages that is still being built is null here and skipped.
				if (m_special_pages[i] == null) {
					continue;
				}
				for (int j=0; j < m_special_pages[i].PuzzleGroupRows.Length; ++j) {
					if (m_special_pages[i].PuzzleGroupRows[j].try_update_puzzle_group(puzzle_group)) {
						m_special_pages[i].PuzzleGroupRows[j].set_show_completed_banners();
						return;
					}
				}
			}
		}
	}

	public override void show_page_selection_dots(bool show) {
		m_special_ui_snap_drag_panel.show_indicators(show);
	}

	/// <summary>
	/// Runs only in PUZZLE mode once PuzzleGroupsUntilPlatinum reaches zero or less. It then turns
	/// on completed banners on every row of every created page, not just one group's row.
	/// </summary>
	private void special_puzzle_group_completed_and_popup_dismissed_listener()
	{
		//Make sure we should actually show the puzzle group completed banners.
		if (PuzzleMain.CurrentGame == PuzzleMain.CurrentGameType.PUZZLE)
		{
			if (PuzzleGroupManager.PuzzleGroupsUntilPlatinum <= 0)
			{
				if (PuzzleMain.CurrentGame == PuzzleMain.CurrentGameType.PUZZLE)
				{
					for (int i = 0; i < m_special_pages.Length; ++i)
					{
						if (m_special_pages[i] != null)
						{
							for (int j = 0; j < m_special_pages[i].PuzzleGroupRows.Length; ++j)
							{
								if (m_special_pages[i].PuzzleGroupRows[j] != null)
								{
									m_special_pages[i].PuzzleGroupRows[j].set_show_completed_banners();
								}
							}
						}
					}
				}
			}
		}
	}
	
    /// <summary>
    /// Pages not created (fewer packs than NUMBER_OF_SPECIAL_PAGES pages hold) are skipped.
    /// </summary>
    public void show_special_pages(bool show) {
		for (int i=0; i < m_special_pages.Length; ++i) {
			if (m_special_pages[i] != null) {
				m_special_pages[i].gameObject.SetActive(show);
			}
		}
	}
	
	/// <summary>
	/// Called by the server download event. While inactive it only clears the finished flag, so
	/// OnEnable builds the new pages later.
	/// </summary>
	protected void new_groups_need_to_be_added() {
		m_special_ui_snap_drag_panel.NumTotalPages = Mathf.CeilToInt(PuzzleGroupManager.Instance.SpecialPuzzleGroupsTotal/(float)PUZZLE_GROUPS_PER_PAGE);
		
		if (this.gameObject.activeInHierarchy)
			StartCoroutine(special_create_puzzle_pages());
		else {
			m_finished_creating_pages = false;
		}
	}

    /// <summary>
    /// Refreshes the first three rows of each created page.
    /// </summary>
    public void refresh_ui() {
        for (int i = 0; i < m_special_pages.Length && i < m_special_ui_snap_drag_panel.NumTotalPages; ++i) {
            if (m_special_pages[i] != null) {
                SpecialPuzzleGroupRowUI row_ui = m_special_pages[i].PuzzleGroupRows[0] as SpecialPuzzleGroupRowUI;
                SpecialPuzzleGroupRowUI row_ui_1 = m_special_pages[i].PuzzleGroupRows[1] as SpecialPuzzleGroupRowUI;
                SpecialPuzzleGroupRowUI row_ui_2 = m_special_pages[i].PuzzleGroupRows[2] as SpecialPuzzleGroupRowUI;
                row_ui.refresh_ui();
                row_ui_1.refresh_ui();
                row_ui_2.refresh_ui();
            }
        }
    }

    /// <summary>
    /// Rebuilding waits for init to have run, so it never starts before the snap-drag panel is
    /// cached. Style pages are refreshed on every enable.
    /// </summary>
    protected override void OnEnable() {
		if (m_init_finished) {
			if (!m_finished_creating_pages) {
				StartCoroutine(special_create_puzzle_pages());
			}
		}
        PuzzleGroupStyleSelector.refresh_pages();
    }

    /// <summary>
    /// These events are static, so without these removals they would keep calling into a destroyed
    /// object.
    /// </summary>
    private void OnDestroy() {
        DownloadManager4Pics.s_new_puzzle_groups_available_from_server_event -= this.new_groups_need_to_be_added;
        IAPOfferUnlockPremiumSetlists.s_purchase_completed_event -= refresh_ui;
        PuzzleGroupManager.s_puzzle_completed_event -= special_puzzle_completed_or_updated_listener;
        PuzzleGroup.s_puzzle_group_platinum_records_reset -= special_puzzle_completed_or_updated_listener;
        PuzzleGroup.s_puzzle_group_progress_reset -= special_puzzle_completed_or_updated_listener;
        PuzzleGroupManager.s_puzzle_group_completed_and_popup_dismissed_event -= special_puzzle_group_completed_and_popup_dismissed_listener;
    }

    #endregion
}
