using UnityEngine;

public class PopupPlatinumModeLocked : PopupBase
{
    [SerializeField]    private UILabel m_locked_description_label  = null;                                                     
    /// <summary>
    /// {0} is PuzzleGroupsUntilPlatinum. {1} is "group" only when that count is exactly 1; any
    /// other count, including 0, gives "groups".
    /// </summary>
    [SerializeField]    private string  m_locked_description_text   = "You need to complete {0} more {1} to unlock.";

    protected override void on_show_start()
    {
        // The base show-start runs first, then the label text is filled in.
        base.on_show_start();

        if (m_locked_description_label != null)
        {
            string locked_text              = string.Format(m_locked_description_text, PuzzleGroupManager.PuzzleGroupsUntilPlatinum, PuzzleGroupManager.PuzzleGroupsUntilPlatinum > 1 ? "groups" : "group");
            m_locked_description_label.text = locked_text;
        }
    }
}
