/*
 * Keeps a list of registered labels for each HUD element kind. Currency and platinum-record labels
 * are rewritten every frame, while puzzle-completion text changes only when puzzle group events
 * arrive. init subscribes to those events and to the infinite-coin change, then applies the
 * current infinite-coin state, rotating currency labels 90 degrees while it is on.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This is the manager for all HUD elements, currency display and message display
/// </summary>
public class HUDUIManager : MonoBehaviour {
    public enum HudElements {
        Currency,
        PlatinumRecords,
        PuzzleCompletion,
    }

    private List<UILabel> m_currency_displays = new List<UILabel>();
    private List<UILabel> m_platinum_record_displays = new List<UILabel>();
    private List<UILabel> m_puzzle_completion_displays = new List<UILabel>();

    #region singleton accessors
    private static HUDUIManager s_instance = null;
    /// <summary>
    /// Only the first instance initializes; a later duplicate neither becomes the instance nor
    /// subscribes. The Instance getter calls init itself when it finds the object first.
    /// </summary>
    void Awake() {
        if (s_instance == null) {
            s_instance = this;
            init();
        }
    }
    public static HUDUIManager Instance {
        get {
            if (s_instance == null) {
                s_instance = GameObject.Find("HUDUIManager").GetComponent<HUDUIManager>();
                s_instance.init();
            }
            return s_instance;
        }
    }
    #endregion

    private void init() {
        PuzzleGroupManager.s_puzzle_completed_and_popup_dismissed_event += puzzle_display_changed_callback;
        PuzzleGroupManager.s_puzzle_group_loaded_event += puzzle_display_changed_callback;
        PowerManager.s_infinite_coins_changed += infinite_coins_changed_callback;
        // The event reports only changes, so the state already in effect is applied once here.
        if (PowerManager.Instance.InfiniteCoinsEnabled) {
            infinite_coins_changed_callback(true);
        }
    }
    
    /// <summary>
    /// A label already in the chosen list is ignored. A new currency label gets the infinite-coin
    /// rotation immediately, because the change callback will not run again until the state flips.
    /// </summary>
    public void register_hud_element(UILabel label, HudElements hud_element) {
        if (hud_element == HudElements.Currency && !m_currency_displays.Contains(label)) {
            m_currency_displays.Add(label);
            if (PowerManager.Instance.InfiniteCoinsEnabled) {
                label.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
            }
        }
        else if (hud_element == HudElements.PlatinumRecords && !m_platinum_record_displays.Contains(label)) {
            m_platinum_record_displays.Add(label);
        }
        else if(hud_element == HudElements.PuzzleCompletion && !m_puzzle_completion_displays.Contains(label)) {
            m_puzzle_completion_displays.Add(label);
        }
    }

    public void pulsate_hud_element(HudElements hud_element) {
        if (hud_element == HudElements.Currency) {
            pulsate_array(m_currency_displays);
        }
        else if (hud_element == HudElements.PlatinumRecords) {
            pulsate_array(m_platinum_record_displays);
        }
        else if(hud_element == HudElements.PuzzleCompletion) {
            pulsate_array(m_puzzle_completion_displays);
        }
    }

    private void pulsate_array(List<UILabel> list) {
        for(int i=0; i<list.Count; i++){
            // Only active labels that carry a UIPulsatingObject pulse; the rest are skipped.
            if(list[i] != null && list[i].gameObject.activeInHierarchy) {
                UIPulsatingObject script = list[i].GetComponent<UIPulsatingObject>();
                if(script != null) {
                    script.pulsate();
                }
            }
        }
    }

    void Update() {
        // currency displays
        string currency_amount = PowerManager.Instance.get_display_currency().ToString();
        // The value is read once per frame and shared by all labels; destroyed labels are skipped
        // but stay in the list.
        for (int i = 0; i < m_currency_displays.Count; i++) {
            if (m_currency_displays[i] != null) {
                m_currency_displays[i].text = currency_amount;
            }
        }
        // platinum record displays
        int platinum_record_amount = PowerManager.Instance.get_display_platinum_records();
        for (int i = 0; i < m_platinum_record_displays.Count; i++) {
            if (m_platinum_record_displays[i] != null) {
                m_platinum_record_displays[i].text = platinum_record_amount.ToString();
            }
        }
    }

    private void puzzle_display_changed_callback(PuzzleGroup puzzle_group) {
        for (int i = 0; i < m_puzzle_completion_displays.Count; i++) {
            if(m_puzzle_completion_displays[i] != null && puzzle_group != null) {
                // Shows the next puzzle number capped at the total: 3 of 10 completed gives
                // "4/10", and 10 of 10 gives "10/10". A null group leaves the labels unchanged.
                m_puzzle_completion_displays[i].text = (Mathf.Min(puzzle_group.NumberOfPuzzlesCompleted + 1, puzzle_group.TotalNumberOfPuzzles)).ToString() + "/" + puzzle_group.TotalNumberOfPuzzles.ToString();
            }
        }
    }

    private void infinite_coins_changed_callback(bool infinite_enabled) {
        for (int i = 0; i < m_currency_displays.Count; i++) {
            if (m_currency_displays[i] != null) {
                // A 90-degree turn about the z axis while infinite coins are on, and back to 0
                // when they turn off.
                m_currency_displays[i].transform.localRotation = Quaternion.Euler(0f, 0f, infinite_enabled ? 90 : 0);
            }
        }
    }
}
