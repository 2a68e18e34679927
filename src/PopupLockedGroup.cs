/*
 * A popup for a locked puzzle group. It shows the unlock cost and a description, and lets the
 * player unlock the group with coins or go to the coin shop. show captures the group and the
 * player's coins, works out once whether the cost is affordable, subscribes to the group-unlocked
 * event and opens the popup. on_show_start fills the labels and on_show_end switches the buttons.
 * While the group's lock timer runs, Update rewrites the countdown about once per second.
 * Dismissing unsubscribes from the event.
 */
using System;
using UnityEngine;

public class PopupLockedGroup : PopupBase
{
    private const int SONGZ_TIMED_DESCRIPTION_LINE_WIDTH = 600; 
    private const float SONGZ_TIMED_DESCRIPTION_SIZE = 40;
    private const  int MOVIEZ_TIMED_DESCRIPTION_LINE_WIDTH = 540; 
    private const float MOVIEZ_TIMED_DESCRIPTION_SIZE = 36;
    /// <summary>
    /// string.Format fills {0} with the cost and {1} with "coin" or "coins" first; set_display_text
    /// then replaces HH, MM and SS with the time left.
    /// </summary>
    private const  string TIMED_DESCRIPTION_STRING = "This group will unlock in HH:MM:SS.\nHaving Fun? You can unlock this group for {0} {1}.";
    private const string TIMED_CANNOT_AFFORD_STRING = "This group will unlock in HH:MM:SS.\nHaving Fun? You can unlock this group for {0} {1}.";
    /// <summary>
    /// XX is replaced with the group's unlock cost through string.Replace.
    /// </summary>
    private const string DESCRIPTION_STRING = "Do you wish to unlock for XX coins?";
    private const string CANNOT_AFFORD_TEXT = "You cannot afford XX coins to unlock.";
    private const string CANNOT_UNLOCK_TEXT = "Complete more puzzle groups to make this group available.";

    [SerializeField] private UILabel                m_cost_label                = null;
    [SerializeField] private UILabel                m_description_label         = null;
    [SerializeField] private GameObject             m_cannot_afford_gameobject  = null;
    [SerializeField] private GameObject             m_confirm_gameobject        = null;
    [SerializeField] private GameObject             m_remove_timers_gameobject  = null;
    [SerializeField] private GameObject[]           m_not_locked_gameobjects    = null;

    private PuzzleGroup                             m_current_puzzle_group      = null;
    /// <summary>
    /// The coin count captured at show. Update compares it against the cost it reads again on each
    /// refresh.
    /// </summary>
    private int                                     m_current_currecy_amount    = 0;
    /// <summary>
    /// Computed once in show. Update reads it, but a running popup never recomputes it.
    /// </summary>
    private bool                                    m_can_spend_currency        = false;
    /// <summary>
    /// Seconds left until the next countdown refresh. It starts at 0, so the first Update with an
    /// active timer refreshes at once.
    /// </summary>
    private float                                   m_next_update_time          = 0;

    public void show(PuzzleGroup current_puzzle_group, int current_currecy_amount)
    {
        m_current_puzzle_group  = current_puzzle_group;
        m_current_currecy_amount= current_currecy_amount;
        // The group is tested as a bool before its cost is read. With no group the flag is false.
        // Example: 120 coins against a cost of 100 gives true, and 99 coins gives false.
        m_can_spend_currency    = m_current_puzzle_group && m_current_currecy_amount >= m_current_puzzle_group.PuzzleGroupUnlockCost;

        // The subscription is removed in on_dismiss_start. While it is open, any group unlock
        // closes this popup through puzzle_group_unlocked.
        PuzzleGroup.s_puzzle_group_unlocked += puzzle_group_unlocked;

        if (m_current_puzzle_group)
        {
            show();
        }
    }
    
    protected override void on_show_start()
    {
        if (m_cost_label)
        {
            // A group that cannot be unlocked shows no cost at all.
            if (m_current_puzzle_group.CanUnlock)
            {
                m_cost_label.text           = m_current_puzzle_group.PuzzleGroupUnlockCost.ToString();
            }
            else
            {
                m_cost_label.text           = string.Empty;
            }
        }

        if (m_description_label)
        {
            // The remove-timers object is switched on first. It is switched off again only in the
            // cannot-unlock case, so every other case leaves it visible.
            m_remove_timers_gameobject.SetActive(true);

            // The branches go in priority order: not unlockable, then a running lock timer, then
            // not affordable, then affordable.
            if(!m_current_puzzle_group.CanUnlock)
            {
                m_description_label.text    = CANNOT_UNLOCK_TEXT;
                m_remove_timers_gameobject.SetActive(false);
            }
            else if(m_current_puzzle_group.IsLockedTimerActive)
            {
                TimeSpan time_left          = m_current_puzzle_group.TimeLeftToUnlock;
                string time_string          = TIMED_DESCRIPTION_STRING;
                int unlock_cost             = m_current_puzzle_group.PuzzleGroupUnlockCost;

                if (m_can_spend_currency)
                {
                    time_string             = string.Format(TIMED_DESCRIPTION_STRING, unlock_cost, unlock_cost == 1 ? "coin" : "coins");
                }
                else
                {
                    time_string             =string.Format(TIMED_DESCRIPTION_STRING, unlock_cost, unlock_cost == 1 ? "coin" : "coins");
                }

                // The placeholders are replaced only after string.Format, so the time digits come
                // from the current TimeLeftToUnlock.
                time_string                 = set_display_text(time_left, time_string);
                m_description_label.text    = time_string;
            }
            else if (!m_can_spend_currency)
            {
                m_description_label.text    = CANNOT_AFFORD_TEXT.Replace("XX", m_current_puzzle_group.PuzzleGroupUnlockCost.ToString());
            }
            else
            {
                m_description_label.text    = DESCRIPTION_STRING.Replace("XX", m_current_puzzle_group.PuzzleGroupUnlockCost.ToString());
            }
        }
    }

    /// <summary>
    /// Confirm shows only for an unlockable, affordable group. Cannot-afford shows only for an
    /// unlockable group the player cannot pay for. When the group cannot be unlocked, both are
    /// hidden and every entry of m_not_locked_gameobjects is turned off.
    /// </summary>
    protected override void on_show_end()
    {
        if (m_confirm_gameobject)
        {
            m_confirm_gameobject.SetActive(m_current_puzzle_group.CanUnlock && m_can_spend_currency);
        }

        if (m_cannot_afford_gameobject)
        {
            m_cannot_afford_gameobject.SetActive(m_current_puzzle_group.CanUnlock && !m_can_spend_currency);
        }

        for (int i = 0; i < m_not_locked_gameobjects.Length; ++i)
        {
            if (m_not_locked_gameobjects[i])
            {
                m_not_locked_gameobjects[i].SetActive(m_current_puzzle_group.CanUnlock);
            }
        }
    }

    private void Update()
    {
        // Nothing refreshes unless the group's lock timer is active.
        if (m_current_puzzle_group.IsLockedTimerActive)
        {
            // The wait is decremented by the frame time, and the refresh runs once it reaches zero
            // or below.
            if ((m_next_update_time -= Time.deltaTime) <= 0)
            {
                TimeSpan time_left          = m_current_puzzle_group.TimeLeftToUnlock;
                // The next refresh waits only for the fractional part of the remaining second, so
                // updates land on whole-second changes. Example: 5.250 s left gives Milliseconds
                // 250, so the next refresh is 0.25 s later, when 5 s remain.
                m_next_update_time          = time_left.Milliseconds / 1000.0f;

                int unlock_cost             = m_current_puzzle_group.PuzzleGroupUnlockCost;
                if (m_cost_label)
                {
                    m_cost_label.text           = unlock_cost.ToString();
                }

                if (m_description_label)
                {
                    string time_string          = string.Empty;
                    
                    
                    if (m_can_spend_currency)
                    {
                        time_string                 = string.Format(TIMED_DESCRIPTION_STRING, unlock_cost, unlock_cost == 1 ? "coin" : "coins");
                    }
                    else if (m_current_currecy_amount < unlock_cost)// don't have enough currency
                    {
                        time_string                 = string.Format(TIMED_DESCRIPTION_STRING, unlock_cost, unlock_cost == 1 ? "coin" : "coins");
                    }
                    else
                    {
                        dismiss();
                        return;
                    }

                    time_string                 = set_display_text(time_left, time_string);
                    m_description_label.text    = time_string;
                }
            }
        }
    }

    /// <summary>
    /// Replaces the HH, MM and SS placeholders with the two-digit hour, minute and second
    /// components of time_left. Example: 3723 s gives 01:02:03. A zero or negative span always
    /// shows 00:00:00.
    /// </summary>
    private string set_display_text(TimeSpan time_left, string description_text)
    {
        if (time_left.TotalSeconds > 0)
        {            
            description_text                   = description_text.Replace("HH", time_left.Hours.ToString("00"));
            description_text                   = description_text.Replace("MM", time_left.Minutes.ToString("00"));
            description_text                   = description_text.Replace("SS", time_left.Seconds.ToString("00"));
        }
        else
        {
            description_text                   = description_text.Replace("HH", "00");
            description_text                   = description_text.Replace("MM", "00");
            description_text                   = description_text.Replace("SS", "00");
        }

        return description_text;
    }

    protected override void on_dismiss_start()
    {
        base.on_dismiss_start();

        PuzzleGroup.s_puzzle_group_unlocked     -= puzzle_group_unlocked;
    }

    /// <summary>
    /// Only forwards the unlock request. The popup closes when the unlock event calls
    /// puzzle_group_unlocked.
    /// </summary>
    public void unlock_group()
    {
        if (PuzzleGroupManager.Instance != null)
        {
            PuzzleGroupManager.Instance.unlock_puzzle_group(m_current_puzzle_group);
        }
    }

    /// <summary>
    /// Dismisses for whichever group is passed; the argument is not compared with the current
    /// group.
    /// </summary>
    private void puzzle_group_unlocked(PuzzleGroup puzzle_group)
    {
        dismiss();
    }

    private void open_shop()
    {
        // The popup is dismissed before the coin shop opens.
        dismiss();
        GameUIManager.Instance.open_shop(ShopScreen.ShopPage.Coins);
    }
}
