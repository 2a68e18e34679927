/*
 * Runs the theme selection screen. It wires each child theme button once, redraws the active
 * buttons from ThemeManager, and turns a press into a purchase prompt, an unlock hint, or a theme
 * switch according to the button's state. Every press ends with a redraw and a game-state save.
 */
using System;
using UnityEngine;

public class ThemeScreen : MonoBehaviour {
    #region Events
	public static event Action<float>			s_purchase_complete_with_price;
	#endregion

	#region Methods
	public void init() {
		if (m_theme_buttons == null) {
            // The true argument includes inactive buttons. The null check makes repeated init
            // calls subscribe only once.
            m_theme_buttons = this.gameObject.GetComponentsInChildren<UIThemeButton>(true);
            for (int i=0; i<m_theme_buttons.Length; ++i) {
                m_theme_buttons[i].m_button_clicked_event += theme_clicked;
            }
        }
	}

    public void refresh() {
        if (m_theme_buttons != null) {
            for (int i=0; i<m_theme_buttons.Length; ++i) {
                if (m_theme_buttons[i] != null && m_theme_buttons[i].gameObject.activeInHierarchy) {
                    // Button position is used as the theme index, so child order has to match
                    // ThemeManager's theme order.
                    m_theme_buttons[i].IntValue = i;
                    m_theme_buttons[i].init(ThemeManager.get_theme(i));
                }
            }
        }
    }
	#endregion

    #region Callbacks
    /// <summary>
    /// The Buyable case only shows a confirmation message, and no coins are spent here. Current and
    /// ComingSoon do nothing. Refresh and save run for every press.
    /// </summary>
    private void theme_clicked(UIActionButton button) {
        UIThemeButton theme_button = button as UIThemeButton;
        if (theme_button != null) {
            switch (theme_button.State) {
            case Theme.State.Buyable:
                if (PowerManager.Instance != null) {
                    if (PowerManager.Instance.can_spend_currency_amount(theme_button.Price)) {
                        GameUIManager.Instance.show_theme_message(string.Format("Are you sure you want to purchase this theme for {0} coins?",theme_button.Price), theme_button.Theme, false);
                    }
                    else if (GameUIManager.Instance != null) {
                        GameUIManager.Instance.show_theme_message("You need more coins to buy this theme!", theme_button.Theme, false);
                    }
                }
            break;
            case Theme.State.Current:
            break;
            case Theme.State.Locked:
                if (GameUIManager.Instance != null) {
                    GameUIManager.Instance.show_theme_message(string.Format("You need {0} Platinum Records to unlock this theme!",theme_button.Theme.PlatinumRequirement), theme_button.Theme, false);
                }
            break;
            case Theme.State.Selectable:
                ThemeManager.set_current_theme_index(theme_button.IntValue);
            break;
            }
        }
        refresh();
		SaveSystem.save_game_state();
    }
    #endregion
	
	#region Variables
	private UIThemeButton[]					m_theme_buttons	= null;
	#endregion
}
