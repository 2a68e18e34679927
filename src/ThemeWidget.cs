using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Recolours an NGUI label and/or sprite on the same object with a per-theme colour; Color.clear
/// means no colour for that theme.
/// </summary>
public class ThemeWidget : MonoBehaviour {
	#region Methods
	public void apply_theme(int index, bool broadcast_change) {
		// Only a negative index returns here; indexes beyond the stored colours are padded below.
		if (index < 0) {
			return;
		}

		if (null == m_label && null == m_sprite) {
			m_label = gameObject.GetComponent<UILabel>();
			m_sprite = gameObject.GetComponent<UISprite>();
		}
		
		while(index >= m_theme_colors.Count) {
			m_theme_colors.Add(Color.clear);
		}
		
		//Ok, this is annoying, color enumerations were not added to inspector before a theme already existed, so we need to upgrade and recreate them every time before using.
		if(m_default_color != Color.clear && m_theme_colors[index] == Color.clear) {
			m_theme_colors[index] = ThemeManager.get_replacement_color(index, m_default_color);
		}

		bool did_color_change = false;
		
		if(m_theme_colors[index] != Color.clear) {
			if(m_label != null) {
				if(!m_label.color.Equals(m_theme_colors[index])) {
					m_label.color = m_theme_colors[index];
					did_color_change = true;
				}
			}
			if(m_sprite != null) {
				if(!m_sprite.color.Equals(m_theme_colors[index])) {
					m_sprite.color = m_theme_colors[index];
					did_color_change = true;
				}
			}
		}

		if (did_color_change) {
		}

		m_active_theme = index;
	}

	/// <summary>
	/// Clears the stored colour so apply_theme recomputes it from the default colour.
	/// </summary>
	public void revert_theme(int index) {
		while(index >= m_theme_colors.Count) {
			m_theme_colors.Add(Color.clear);
		}
		m_theme_colors[index] = Color.clear;
		apply_theme(index, true);
	}
	#endregion

	#region Unity Methods
	private void OnEnable() {
		if (PuzzleMain.IsGameBuilding)
			return;

		//Check if CaseStudy System is initialized yet, skip it if its not.
		if (!CaseStudyManager.IsInitialized) {
			// Retries once case study setup finishes; each deferred enable adds another
			// subscription.
			CaseStudyManager.s_initialization_event += OnEnable;
			return;
		}

		int index = ThemeManager.get_current_theme().Index;
		m_label = gameObject.GetComponent<UILabel>();
		m_sprite = gameObject.GetComponent<UISprite>();

		apply_theme(index, false);
	}
	#endregion
	
	#region Variables
	[SerializeField] private ThemeWidgetUpdater		m_widget_updater = null;
	[SerializeField] private bool					m_listens_to_updates = true;
	[SerializeField] private Color 					m_default_color = Color.clear;	//color to use if no color exists for the set theme.
	[SerializeField] private List<Color> 			m_theme_colors = new List<Color>();
	public bool										m_revert_current = false;
	public bool										m_revert_all = false;
	
	private UILabel									m_label = null;
	private UISprite								m_sprite = null;
	
	private int										m_active_theme = -1;
	#endregion
}
