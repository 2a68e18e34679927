/*
 * On click, clears the automation settings unless this button keeps them and hands ForceInput to
 * InputLogger, then loads scene 1; with no AutomationSetup instance, it only loads the scene.
 */
using UnityEngine;


public class AutomationStartGameButton : MonoBehaviour 
{
    [SerializeField]
    private bool m_start_game_with_automation_settings;


    //-------------------

    private void OnClick()
    {
        AutomationSetup setup = AutomationSetup.Instance;
        if (setup != null)
        {
            if (!m_start_game_with_automation_settings)
            {
                setup.clear_all_settings();
            }

            InputLogger.AutomatedInputRunning = setup.ForceInput;
        }

        Application.LoadLevel(1);
    }
}
