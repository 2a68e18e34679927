/*
 * A message popup that shows each message through a PopupError instead, playing a click sound only
 * when that error popup is not already active.
 */
using UnityEngine;

public class PopupMessageSongz : PopupMessage
{
    [SerializeField]
    private PopupError m_popup_error;

    public override void begin_show(string message, float message_duration)
    {
        if (!m_popup_error.gameObject.activeInHierarchy)
        {
            SoundManager.play_sound_static(SoundItem.SoundEnum.BUTTON_CLICK);
        }

        m_popup_error.show(message);
    }
}
