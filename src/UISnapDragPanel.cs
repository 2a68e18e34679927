/*
 * Turns a draggable panel into a paged carousel. When a drag ends it snaps to the previous, the
 * same or the next page, and the buttons step pages, wrapping around if allowed. Only a few page
 * objects exist: as the current page moves, pages that fell out of reach are given the page
 * numbers coming into reach, moved, and announced through m_page_reordered_event so their contents
 * can be refilled. One indicator per page shows the count, with m_active_indicator placed over the
 * current one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(UIDraggablePanel))]
public class UISnapDragPanel : MonoBehaviour
{ 
	[SerializeField] private UIActionButton m_last_page_button = null;
	[SerializeField] private UIActionButton m_next_page_button = null;
	[SerializeField] private GameObject m_page_indicator_prefab = null;
	[SerializeField] private GameObject m_active_indicator = null;
	[SerializeField] private UIGrid m_page_indicator_grid = null;
	[SerializeField] private UIDraggablePanel m_draggable_panel = null;
	[SerializeField] private float m_page_offset = 700;
	[SerializeField] private float m_page_y_position = -250f;
	/// <summary>
	/// Fraction of a page a drag must pass, in either direction, before a release switches pages.
	/// </summary>
	[SerializeField] private float m_next_page_drag_threshold = .2f;
	[SerializeField] private bool m_loop_around = true;

	//UnityComponents
	private Transform m_draggable_panel_transform = null;

	private int m_page = 0;
	private List<GameObject> m_page_indicators = new List<GameObject>();
	private Vector3 m_first_page_local_position = Vector3.zero;
	private int m_total_pages = 3;
	/// <summary>
	/// Page numbers currently held by the recycled page objects; Start fills it with 0, 1 and 2.
	/// </summary>
	private List<int> m_pages_currently_loaded = new List<int>( );

	public event Action<UISnapDragPage> m_page_reordered_event;

	public UISnapDragPage[] SnapDragPages { get;  set; }
	public UIDraggablePanel DraggablePanel { get { return m_draggable_panel; } }

	public float PageOffset { get { return m_page_offset; } }

	public int CurrentPage
	{
		get
		{
			return m_page;
		}
	}

	public void refresh()
	{
		if(!gameObject.activeSelf)
		{
			return;
		}

		// The active marker sits on the indicator for m_page, and it is hidden when there is only
		// one page.
		if(m_active_indicator != null && m_page_indicators.Count > 1) 
		{
			m_active_indicator.transform.position = (m_page_indicators[m_page].transform.position);
		}
		
		if(m_active_indicator != null)
		{
			m_active_indicator.SetActive(NumTotalPages > 1);
		}
	}

	void OnEnable( )
	{
		//we have to show every time we enable them because they might have got disabled before we awoken originally
		show_indicators(true);
		refresh();
	}

	// Use this for initialization
	void Start()
	{
		// The starting position counts as page 0; every page target and drag measure is taken
		// relative to it.
		m_first_page_local_position = transform.localPosition;
        
		m_pages_currently_loaded.Add(0);
		m_pages_currently_loaded.Add(1);
		m_pages_currently_loaded.Add(2);

		if(m_draggable_panel == null)
		{
			m_draggable_panel = gameObject.GetComponent<UIDraggablePanel>();
		}

		if(m_draggable_panel != null)
		{
			m_draggable_panel_transform = m_draggable_panel.transform;
			m_draggable_panel.onDragFinished += on_drag_finished;
			// With no momentum the panel stays where it is released, so on_drag_finished alone
			// decides the snap.
			m_draggable_panel.momentumAmount = 0f;

			if(m_last_page_button)
			{
				m_last_page_button.m_button_clicked_event += last_page;
			}
			if(m_next_page_button)
			{
				m_next_page_button.m_button_clicked_event += next_page;
			}
		}
	}

	//==========================================================================================
	//  INTERFACE
	//==========================================================================================
	public int NumTotalPages
	{
		get
		{
			return m_total_pages;
		}
		set
		{
			int old_total_pages = m_total_pages;
			m_total_pages = value;
			// Indicators are created first; check_final_page then uses the old total to detect a
			// page added while the view sits on the last one.
			setup_page_indicators();
			check_final_page(old_total_pages);
			show_indicators(m_total_pages > 1);
		}
	}

	public void show_indicators( bool show )
	{
        if (!this.gameObject.activeInHierarchy || m_page_indicator_grid == null)
        { 
            return; 
        }
        int count = 0;

		foreach(Transform child in m_page_indicator_grid.transform)
		{
            // Only the first NumTotalPages children are shown, and none at all when there is one
            // page.
            child.gameObject.SetActive((count++ < NumTotalPages) && (NumTotalPages > 1));
		}
		// Shifts the grid left by half its width to center it: cellWidth 30 with four pages gives
		// x = -60.
		m_page_indicator_grid.transform.localPosition = new Vector3(
			m_page_indicator_grid.cellWidth * NumTotalPages * - 0.5f, 
			m_page_indicator_grid.transform.localPosition.y, 
			m_page_indicator_grid.transform.localPosition.z
		);
		m_page_indicator_grid.Reposition();
		refresh();
	}

	//==========================================================================================
	//==========================================================================================

	private void setup_page_indicators( )
	{
		if(m_page_indicator_prefab != null && m_page_indicator_grid != null)
		{
			// if we need more indicators, add them
			if(m_page_indicators.Count < m_total_pages)
			{
				for(int i = m_page_indicators.Count; i < m_total_pages; i++)
				{
                    GameObject indicator = GameObject.Instantiate(m_page_indicator_prefab) as GameObject;
					indicator.transform.parent = m_page_indicator_grid.transform;
					indicator.transform.localScale = Vector3.one;
					m_page_indicators.Add( indicator );
				}
			}

			m_page_indicator_grid.transform.localPosition = new Vector3(
				m_page_indicator_grid.cellWidth * m_total_pages * - 0.5f, 
				m_page_indicator_grid.transform.localPosition.y, 
				m_page_indicator_grid.transform.localPosition.z
			);
			m_page_indicator_grid.Reposition();
			// Lets the active marker follow the indicators once the grid has laid them out.
			m_page_indicator_grid.onReposition = refresh;
		}
		else if(m_page_indicator_grid != null)
		{
			foreach(Transform child in m_page_indicator_grid.transform)
			{
				m_page_indicators.Add( child.gameObject );
			}
		}
	}

	private void on_drag_finished( )
	{
		// Fractional page in view: with offset 700, dragging 210 units left from page 0 gives 0.3.
		float dragged_page_value = (m_first_page_local_position.x - m_draggable_panel_transform.localPosition.x) / m_page_offset;
		float direction = Mathf.Sign( dragged_page_value - m_page );

		float t = dragged_page_value - Mathf.Floor(dragged_page_value);
		int new_page;

		// Forward, t 0.3 beats the 0.2 threshold and rounds up to page 1. Backward from page 2, a
		// value of 1.7 gives t 0.7, which is not above 0.8, so it floors to page 1.
		if((direction > 0 && t > m_next_page_drag_threshold) ||
		   (direction < 0 && t > (1 - m_next_page_drag_threshold)))
		{
			new_page = (int)Mathf.Ceil(dragged_page_value); // roll to the next page
		}
		else
		{
			new_page = (int)Mathf.Floor(dragged_page_value);
		}

		// ensure that when we snap to a new page it's the next page or previous page
		if(new_page < m_page)
		{
			go_to_page(m_page - 1);
		}
		else if(new_page > m_page)
		{
			go_to_page(m_page + 1);
		}
		else
		{
			go_to_page(m_page);
		}
	}

	private void next_page(UIActionButton unused_button = null)
	{
		if(m_page < m_total_pages - 1)
		{
			go_to_page(m_page + 1);
		}
		else if(m_loop_around)
		{
			go_to_page(0);
		}
	}

	private void last_page(UIActionButton unused_button = null)
	{
		if(m_page > 0)
		{
			go_to_page(m_page - 1);
		}
		else if(m_loop_around)
		{
			go_to_page(m_total_pages - 1);
		}
	}

	public void go_to_page( int page_number )
	{
		int previous_page = m_page;
		m_page = Mathf.Clamp(page_number, 0, m_total_pages - 1);

		// Springs the panel toward the page's position, offset left by one page width per page,
		// with strength 13.
		SpringPanel.Begin(m_draggable_panel.gameObject, m_first_page_local_position + Vector3.left*(m_page_offset*m_page), 13);

		refresh();

		//now prepare for the upcoming page
		int next_page = (2*m_page) - previous_page;
		// Reaches one page further in the direction of travel: moving from 1 to 2 gives 3, and the
		// page to free is 2*1-2 = 0, so page 0's object becomes page 3.
		if(MathHelper.within(next_page, 0, m_total_pages)
			&& !m_pages_currently_loaded.Contains(next_page))
		{
			int previous_page_to_free = (2*previous_page) - m_page;
			update_pages_loaded(previous_page_to_free, next_page);
		}

		// a jump of more than one page moves the pages left behind to the new page and its neighbours
		for(int page = m_page - 1; page <= m_page + 1; page++)
		{
			// With five pages and pages 2, 3 and 4 loaded, jumping to 0 turns 2 into 0 and then 3
			// into 1, while 4 stays.
			int slot_to_free = m_pages_currently_loaded.FindIndex(loaded_page => Mathf.Abs(loaded_page - m_page) > 1);
			if(MathHelper.within(page, 0, m_total_pages) && !m_pages_currently_loaded.Contains(page) && slot_to_free >= 0)
			{
				update_pages_loaded(m_pages_currently_loaded[slot_to_free], page);
			}
		}
	}

	private void check_final_page(int previous_total)
	{
		// With five pages growing to six while on page 4, and pages 2, 3 and 4 loaded, page 2's
		// object becomes page 5.
		if(NumTotalPages > previous_total &&
			m_page == previous_total-1)
		{
			//special case when new page added
			if(m_page-2 >= 0)
			{
				update_pages_loaded(m_page-2, m_page+1);
			}
		}
	}

	private void update_pages_loaded(int previous_page, int next_page)
	{
		// Without page objects nothing changes, not even the list of loaded numbers.
		if(SnapDragPages == null)
		{
			return;
		}

		//move the page number
		for(int i = 0; i < m_pages_currently_loaded.Count; i++)
		{
			if(m_pages_currently_loaded[i] == previous_page)
			{
				m_pages_currently_loaded[i] = next_page;
				break;
			}
		}

		//move the array idx
		for(int i = 0; i < SnapDragPages.Length; i++)
		{
			if(SnapDragPages[i].PageNumber == previous_page)
			{
				SnapDragPages[i].PageNumber = next_page;
				// Placed one page offset apart along x at the fixed row height, in step with where
				// the panel scrolls for that page.
				SnapDragPages[i].transform.localPosition = new Vector3(next_page * m_page_offset, m_page_y_position);
				if(m_page_reordered_event != null)
				{
					// Listeners receive the moved page so they can refill it for its new number.
					m_page_reordered_event(SnapDragPages[i]);
				}
				break;
			}
		}
	}
}
