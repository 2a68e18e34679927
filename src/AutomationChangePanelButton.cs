/*
 * On click, asks the shared AutomationSetup instance, if one exists, to switch to the panel at
 * this button's serialized index.
 */
using UnityEngine;

public class AutomationChangePanelButton : MonoBehaviour 
{
    [SerializeField]
    private int m_panel_index;


    //--------------

    private void OnClick()
    {
        AutomationSetup setup = AutomationSetup.Instance;
        if (setup != null)
        {
            setup.change_panel(m_panel_index);
        }
    }
}
