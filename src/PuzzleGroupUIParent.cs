/*
 * Builds three swipeable pages of puzzle-group rows under a snap-drag panel and keeps them in step
 * with puzzle-group events. init stores the main screen, sizes the panel's page count from the
 * total number of groups, registers with PuzzleGroupStyleSelector and starts page creation if the
 * object is active. OnEnable restarts creation when init has finished but the pages have not.
 * create_puzzle_pages subscribes the listeners, instantiates missing pages one second apart, then
 * passes the array to the panel and moves to the page of the latest completed free group.
 */
using UnityEngine;
using System.Collections;

public class PuzzleGroupUIParent : MonoBehaviour
{
	#region Constants
	protected const int NUMBER_OF_PAGES = 3;
	protected const int PUZZLE_GROUPS_PER_ROW = 3;
	protected const int PUZZLE_GROUP_ROWS_PER_PAGE = 3;
	/// <summary>
	/// Nine groups per page, so row j on page i starts at i * 9 + j * 3; page 1, row 2 starts at
	/// group 15.
	/// </summary>
	protected const int PUZZLE_GROUPS_PER_PAGE = PUZZLE_GROUPS_PER_ROW * PUZZLE_GROUP_ROWS_PER_PAGE;
	#endregion
	
	#region Variables
	#region Member Variables
	[SerializeField]
	private string m_page_name = string.Empty;
	[SerializeField]
	private UIPuzzlePage m_page_prefab;

	private UISnapDragPanel m_ui_snap_drag_panel;

	/// <summary>
	/// Fixed at three slots and filled by create_page; a null slot means that page has not been
	/// created yet.
	/// </summary>
	protected UIPuzzlePage[] m_pages = new UIPuzzlePage[NUMBER_OF_PAGES];
	protected MainScreen m_main_screen_reference = null;

	/// <summary>
	/// Set only at the end of create_puzzle_pages; together with m_init_finished it lets OnEnable
	/// tell an interrupted build from a finished one.
	/// </summary>
	protected bool m_finished_creating_pages = false;
	protected bool m_init_finished = false;
	#endregion
	#endregion
	
	#region Member Functions

	public virtual void init(MainScreen main_screen_ref)
	{		
		m_main_screen_reference = main_screen_ref;
		m_ui_snap_drag_panel = gameObject.GetComponent<UISnapDragPanel>();
		// Page count is the ceiling of groups / 9, so 20 groups give ceil(2.22) = 3 pages.
		m_ui_snap_drag_panel.NumTotalPages = Mathf.CeilToInt(PuzzleGroupManager.Instance.PuzzleGroupsTotal / (float) PUZZLE_GROUPS_PER_PAGE);
		DownloadManager4Pics.s_new_puzzle_groups_available_from_server_event += new_groups_need_to_be_added;
		
		//Only do this if the LIS has loaded in.
		if (gameObject.activeInHierarchy)
		{
			StartCoroutine(create_puzzle_pages());
		}
		
		m_init_finished = true;
		PuzzleGroupStyleSelector.add_parent(this);
	}

	public IEnumerator create_puzzle_pages()
	{
		yield return new WaitForEndOfFrame();
		
		// Register for callbacks, removing them first in case a disable stopped an earlier run.
		PuzzleGroupManager.s_puzzle_completed_event -= this.puzzle_completed_or_updated_listener;
		PuzzleGroupManager.s_puzzle_completed_event += this.puzzle_completed_or_updated_listener;
		PuzzleGroup.s_puzzle_group_platinum_records_reset -= this.puzzle_completed_or_updated_listener;
		PuzzleGroup.s_puzzle_group_platinum_records_reset += this.puzzle_completed_or_updated_listener;
		PuzzleGroup.s_puzzle_group_progress_reset -= this.puzzle_completed_or_updated_listener;
		PuzzleGroup.s_puzzle_group_progress_reset += this.puzzle_completed_or_updated_listener;
		PuzzleGroupManager.s_puzzle_group_completed_and_popup_dismissed_event -= this.puzzle_group_completed_and_popup_dismissed_listener;
		PuzzleGroupManager.s_puzzle_group_completed_and_popup_dismissed_event += this.puzzle_group_completed_and_popup_dismissed_listener;
		
		// Create a UI puzzle page for each page's worth of puzzle groups.
		int i; 
		for(i = 0; i < m_pages.Length; i++)
		{
			// Only empty slots are created, so a restarted run continues from the first missing
			// page instead of duplicating pages.
			if (m_pages[i] == null)
			{
				// Create the page then wait a second before creating the next. //
				create_page(i);
				yield return new WaitForSeconds(1.0f);
			}
		}

		// The panel is wired up only after every page exists; if the object is disabled partway
		// through, these steps run in the restarted coroutine.
		m_ui_snap_drag_panel.m_page_reordered_event += this.page_reordered_listener;
		m_ui_snap_drag_panel.SnapDragPages = m_pages;
		switch_to_latest_puzzle_page();
		
		UIDraggablePanel draggable_panel = gameObject.GetComponent<UIDraggablePanel>();
		if (draggable_panel)
		{
			draggable_panel.enabled = true;
		}
		m_finished_creating_pages = true;
	}

	private void create_page (int i) 
	{

		// The prefab must be valid to do anything.
		if (m_page_prefab != null)
		{
			// Instantiate a new UI puzzle page and place it in this parent.
			m_pages[i] = Instantiate(m_page_prefab);
			// Each page is shifted right by i * PageOffset, so page 2 sits two offsets to the
			// right of the prefab position.
			m_pages[i].transform.localPosition += Vector3.right * (i * m_ui_snap_drag_panel.PageOffset);
			m_pages[i].name = "UIPuzzlePage" + i;
			UnityHelper.add_child_to_parent(m_pages[i].gameObject, gameObject, true);
			m_pages[i].PageNumber = i;
			
			// For each row, initialize it with the correct puzzle group references.
			for (int j = 0; j < m_pages[i].PuzzleGroupRows.Length; j++)
			{
				m_pages[i].PuzzleGroupRows[j].init(m_main_screen_reference.puzzle_group_button_clicked, i * PUZZLE_GROUPS_PER_PAGE + j * PUZZLE_GROUPS_PER_ROW);
			}
		}

	}
	protected virtual void OnEnable()
	{
		if (m_init_finished && !m_finished_creating_pages)
		{
			StartCoroutine(create_puzzle_pages());
		}
		PuzzleGroupStyleSelector.refresh_pages();
	}

	/////////////////////////////////////////////////////
	// OnDestroy - Unregister callbacks.
	/////////////////////////////////////////////////////
	void OnDestroy()
	{
		DownloadManager4Pics.s_new_puzzle_groups_available_from_server_event -= new_groups_need_to_be_added;
		PuzzleGroupManager.s_puzzle_completed_event -= this.puzzle_completed_or_updated_listener;
		PuzzleGroup.s_puzzle_group_platinum_records_reset -= this.puzzle_completed_or_updated_listener;
		PuzzleGroup.s_puzzle_group_progress_reset -= this.puzzle_completed_or_updated_listener;
		PuzzleGroupManager.s_puzzle_group_completed_and_popup_dismissed_event -= this.puzzle_group_completed_and_popup_dismissed_listener;
	}

	/// <summary>
	/// After the panel reorders pages, each row is re-initialised from the page's PageNumber so it
	/// shows the groups for its current page.
	/// </summary>
	protected void page_reordered_listener(UISnapDragPage page)
	{
		UIPuzzlePage ui_page = page as UIPuzzlePage;
		if (ui_page)
		{
			for (int j = 0; j < ui_page.PuzzleGroupRows.Length; j++)
			{
				ui_page.PuzzleGroupRows[j].init(m_main_screen_reference.puzzle_group_button_clicked, ui_page.PageNumber * PUZZLE_GROUPS_PER_PAGE + j * PUZZLE_GROUPS_PER_ROW);
			}
		}
	}
	
	/////////////////////////////////////////////////////
	// Callback for when a puzzle is completed.
	/////////////////////////////////////////////////////
	private void puzzle_completed_or_updated_listener(PuzzleGroup puzzle_group)
	{
		// Only bother the page rows if this thing is active. (and set with the static)
		if (puzzle_group != null && PuzzleGroupStyleSelector.GetCurrentPage == this)
		{
			// Runs only when this parent is the selector's current page; stops at the first row
			// that holds the group and refreshes that row's banners.
			for (int i = 0; i < m_pages.Length; i++)
			{
				if (m_pages[i] == null)
				{
					continue;
				}
				for (int j = 0; j < m_pages[i].PuzzleGroupRows.Length; j++)
				{
					if (m_pages[i].PuzzleGroupRows[j].try_update_puzzle_group(puzzle_group))
					{
						m_pages[i].PuzzleGroupRows[j].set_show_completed_banners();
						return;
					}
				}
			}
		}
	}
	
	public void switch_to_latest_puzzle_page()
	{
		// Target page is FreePuzzleGroupsCompleted / 9 using integer division; with 20 completed
		// and the panel on page 0, go_to_page is called for 0, 1 and 2. If the panel is already
		// past the target, nothing is called.
		for (int i = PuzzleGroupManager.FreePuzzleGroupsCompleted/PUZZLE_GROUPS_PER_PAGE, j = m_ui_snap_drag_panel.CurrentPage; j <= i; j++)
		{
			m_ui_snap_drag_panel.go_to_page(j);
		}
	}

	private void puzzle_group_completed_and_popup_dismissed_listener()
	{
		// show platinum category tutorial
		if(PuzzleMain.CurrentGame == PuzzleMain.CurrentGameType.CrackingTheCase && PuzzleGroupManager.PuzzleGroupsUntilPlatinum <= 0)
		{
			// Shown once the platinum threshold is reached in CrackingTheCase, after which the
			// banners on every created row are refreshed.
			PopupUIManager.Instance.show_tutorial_popup(TutorialManager.TutorialTipCategories.PlatinumRecords);

			if(PuzzleMain.CurrentGame == PuzzleMain.CurrentGameType.CrackingTheCase)
			{
				for(int i = 0; i < m_pages.Length; i++)
				{
					if (m_pages[i] != null)
					{
						for(int j = 0; j < m_pages[i].PuzzleGroupRows.Length; j++)
						{
							m_pages[i].PuzzleGroupRows[j].set_show_completed_banners();
						}
					}
				}
			}
		}
	}
	
	protected void new_groups_need_to_be_added()
	{
		// Recomputes only the panel's page count when the server reports new groups; the page
		// array keeps its three slots.
		m_ui_snap_drag_panel.NumTotalPages = Mathf.CeilToInt(PuzzleGroupManager.Instance.PuzzleGroupsTotal / (float) PUZZLE_GROUPS_PER_PAGE);
	}
	
	public virtual void show_page_selection_dots(bool show)
	{
		// Called by PuzzleGroupStyleSelector when this page type is shown or hidden.
		m_ui_snap_drag_panel.show_indicators(show);
	}
	#endregion
	
	#region Properties
	public string PageName
	{
		get { return (m_page_name); }
	}
	#endregion
}
