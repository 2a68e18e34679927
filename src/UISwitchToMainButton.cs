using UnityEngine;

/// <summary>
/// UI script for switching panels into the main screen.  Requires extra processing for platinum puzzle unless this is removed!!!
/// </summary>
public class UISwitchToMainButton : UIButtonBase
{
    protected override void OnClick()
    {   
        // Platinum mode blocks the direct return: the exit dialog is shown and no screen switch
        // happens here.
        if (PuzzleGroupManager.Instance.IsCurrentPuzzleGroupPlatinum == true)
        {
            // Pop up the exit platinum dialog.  Can't go to the main screen without exiting out of platinum mode.
            SoundManager.play_sound_static(SoundItem.SoundEnum.BUTTON_OPEN);
            
            PopupPlatinumExit platinumPopup = PopupUIManager.Instance.get_popup(PopupBase.PopupType.PlatinumModeExit) as PopupPlatinumExit;
            if (platinumPopup != null)
            {                
                platinumPopup.show();
            }
        }
        else if (TutorialManager.Instance.is_tutorial_showing() == false)
        {
            SoundManager.play_sound_static(SoundItem.SoundEnum.BUTTON_CLOSE);
            GameUIManager.Instance.switch_to_core_screen(GameUIManager.PanelScreenTypes.MainScreen, true);            
        }
    }
}
