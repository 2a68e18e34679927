/*
 * A platinum success popup that pauses the group's platinum timer while it shows and restarts it
 * after dismissal finishes.
 */
using UnityEngine;

public class PopupPlatinumSuccess : PopupBase
{
    private PuzzleGroup                                         m_current_puzzle_group  = null;

    public void show(PuzzleGroup puzzle_group)
    {
        // The group is stored even when it is null. on_dismiss_end then skips the restart, but the
        // popup still shows.
        m_current_puzzle_group                                  = puzzle_group;

        if (m_current_puzzle_group != null)
        {
            m_current_puzzle_group.stop_platinum_timer();
        }

        show();
    }
    
    protected override void on_dismiss_end()
    {
        if (m_current_puzzle_group != null)
        {
            m_current_puzzle_group.start_platinum_timer();
        }
    }
}
