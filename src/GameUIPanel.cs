/*
 * Each panel reports its own enable and disable through static events that GameUIManager listens
 * to, passing whether its type lies beyond MAIN_PANEL_SIZE, meaning it is a sub screen. Panels
 * with a dismiss behavior subscribe to the enable event while active and hide themselves when a
 * different panel is enabled. A one-shot event fires on the panel's first Update in a later frame
 * than its OnEnable.
 */
using UnityEngine;
using System;

/// <summary>
/// Base class for any UIComponent which could be shown or hidden throughout the course of the puzzle game
/// When one of these panels are shown an event is fired telling listeners which panel is shown
/// </summary>
public class GameUIPanel: MonoBehaviour {
    public static event Action<GameUIManager.PanelScreenTypes, bool> s_panel_enabled;
    public static event Action<GameUIManager.PanelScreenTypes, bool> s_panel_disabled;
    public static event Action<GameUIManager.PanelScreenTypes> s_first_update_after_on_enable_event;

    [SerializeField]
    private GameUIManager.PanelScreenTypes m_screen_type = GameUIManager.PanelScreenTypes.None;
    [SerializeField]
    private PanelChangeBehavior m_dismiss_on_panel_change;

    private int m_frame_when_enabled = -1;
    private bool m_update_after_on_enable_has_not_executed = false;

    void OnEnable() {
        // Panels typed None or MAIN_PANEL_SIZE neither report nor subscribe.
        if(m_screen_type != GameUIManager.PanelScreenTypes.None && m_screen_type != GameUIManager.PanelScreenTypes.MAIN_PANEL_SIZE) {
            if (s_panel_enabled != null) {
                s_panel_enabled(m_screen_type, is_this_panel_a_subscreen());
            }
            if (m_dismiss_on_panel_change != PanelChangeBehavior.None) {
                // Subscribed after raising this panel's own enable event, so the panel does not
                // react to itself being enabled.
                s_panel_enabled += dismiss_panel;
            }
            m_frame_when_enabled = Time.frameCount;
            m_update_after_on_enable_has_not_executed = true;
        }
    }
    
    void OnDisable() {
        if(m_screen_type != GameUIManager.PanelScreenTypes.None && m_screen_type != GameUIManager.PanelScreenTypes.MAIN_PANEL_SIZE) {
            if (s_panel_disabled != null) {
                s_panel_disabled(m_screen_type, is_this_panel_a_subscreen());
            }
            if (m_dismiss_on_panel_change != PanelChangeBehavior.None) {
                s_panel_enabled -= dismiss_panel;
            }
        }
    }

    void Update() {
        // The frame check makes the event wait for a later frame than OnEnable, even if Update
        // runs in the same frame.
        if ((m_update_after_on_enable_has_not_executed) && (Time.frameCount > m_frame_when_enabled) ) {
            if (s_first_update_after_on_enable_event != null){
                s_first_update_after_on_enable_event(m_screen_type);
            }
            m_update_after_on_enable_has_not_executed = false;
        }
    }

    // true if we are not part of the main ui manager screens
    private bool is_this_panel_a_subscreen() {
        // For example, ExitSubScreen (3) > 2 is true, while PuzzleScreen (0) and MainScreen (1)
        // are false.
        return m_screen_type > GameUIManager.PanelScreenTypes.MAIN_PANEL_SIZE;
    }

    private void dismiss_panel(GameUIManager.PanelScreenTypes new_screen, bool is_subscreen) {
        // DismissOnMainPanelChange ignores sub screens, while DismissOnMainOrSubPanelChange hides
        // on any other panel. For example, a panel set to DismissOnMainPanelChange stays open when
        // the exit sub screen is enabled but hides when MainScreen is enabled.
        if (new_screen != m_screen_type &&
            !(m_dismiss_on_panel_change == PanelChangeBehavior.DismissOnMainPanelChange && is_subscreen)) {
            NGUITools.SetActive(gameObject, false);
        }
    }

    private enum PanelChangeBehavior {
        None = 0,
        DismissOnMainPanelChange,
        DismissOnMainOrSubPanelChange,
    }
    
}
