/*
 * Describes one purchasable visual theme: its name, coin price, platinum-record requirement,
 * screenshot, palette and background prefab. It works out the theme's state from ThemeManager and
 * saved purchase flags, and can load its background under an anchor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Theme : MonoBehaviour {
	#region Enumerations
	public enum State {
		Buyable,
		Selectable,
		Locked,
		Current,
		ComingSoon,
	}
	#endregion

	#region Properties
	public int Index {
		get; set;
	}
	
	public List<Color> Colors {
		get {return m_colors;}
	}
	
	public string Name {
		get {return m_name;}
	}
	public int Price {
		get {return m_price;}
	}
	public int PlatinumRequirement {
		get {return m_platinum_requirement;}
	}
	public Texture ScreenShot {
		get {return m_screen_shot;}
	}
	#endregion
	
	#region Variables
	[SerializeField] private string 			m_name = null;
	[SerializeField] private int				m_price = 0;
	[SerializeField] private int 				m_platinum_requirement = 0;
	[SerializeField] private Texture 			m_screen_shot = null;
	[SerializeField] private GameObject 		m_background_prefab = null;
	[SerializeField] private List<Color>		m_colors = null;
	#endregion
	
	#region Methods
	public void load_background(GameObject parent) {
		// Does nothing outside play mode or without a parent. Old children are removed with
		// Destroy, which only takes effect at the end of the frame.
		if(Application.isPlaying && parent != null) {
			// Clear the parent of any old backgrounds.
			foreach(Transform child in parent.transform) {
				if(Application.isPlaying) {
					Destroy(child.gameObject);
				} else {
					DestroyImmediate(child.gameObject);
				}
			}
			
			// Create the background and attach it to the parent as a child.
			if (m_background_prefab != null) {
				GameObject background = Instantiate(m_background_prefab) as GameObject;
				UnityHelper.add_child_to_parent(background, parent, true);
				AutomaticRotation rotation_script = background.GetComponentInChildren<AutomaticRotation>();
				if(rotation_script != null) {
					// The main background anchor follows the global rotation setting; every other
					// anchor always rotates.
					if(parent == GameUIManager.MainBackgroundAnchor) {
						rotation_script.Rotating = GameUIManager.ShouldBackgroundRotate;
					} else {
						rotation_script.Rotating = true;
					}
				}
			}
		}
	}

	/// <summary>
	/// Checked in order Current, purchased (Selectable), buyable (Buyable), otherwise Locked.
	/// ComingSoon is never returned here.
	/// </summary>
	public State get_state() {
		State state = Theme.State.Locked;
		if(this == ThemeManager.get_current_theme()) {
			state = Theme.State.Current;
		} else if(is_purchased()) {
			state = Theme.State.Selectable;
		} else if(is_buyable()) {
			state = Theme.State.Buyable;
		}
		return state;
	}
	
	/// <summary>
	/// Reading this has a side effect. A free theme whose requirement is met is recorded as bought
	/// on the spot, so it reports Selectable without a purchase step.
	/// </summary>
	public bool is_purchased() {
		if(is_buyable() && m_price == 0) {
			ThemeManager.buy_theme(this);
		}
		return SaveSystem.get_bool(ThemeManager.SAVE_THEME_PREFIX + ThemeManager.get_theme_index(this), false);
	}
	
	public bool is_buyable() {
		// A requirement of 0 is met by any record count of zero or more.
		return PowerManager.Instance.get_display_platinum_records() >= m_platinum_requirement;
	}
	#endregion
}
