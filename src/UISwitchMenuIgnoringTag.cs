using UnityEngine;

/// <summary>
/// UI script for switching the menu to another panel, and ignoring the tag that says what should be showing.
/// </summary>
public class UISwitchMenuIgnoringTag : MonoBehaviour
{
    [SerializeField]private GameObject current_panel_object = null;
    [SerializeField]private GameObject next_panel_object = null;
    [SerializeField]private string tag_to_ignore = string.Empty;
    
    public void OnClick()
    {
        // Unity object truthiness: a destroyed or unassigned panel is skipped.
        if (next_panel_object)
        {
            // Next panel is shown before the current one is hidden.
            UnityHelper.set_active_ignoring_tag(next_panel_object, tag_to_ignore);
        }

        if (current_panel_object)
        {
            NGUITools.SetActive(current_panel_object, false);
        }
    }
}
