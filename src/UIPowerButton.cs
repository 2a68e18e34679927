/*
 * On click, a button with a power type other than None either spends currency on that power at
 * once inside a platinum puzzle, with a sound for success or for lacking funds, or otherwise opens
 * the power panel popup for that type.
 */
using UnityEngine;

/// <summary>
/// This Class handles the UI behavior of the Power Button
/// </summary>
public class UIPowerButton : UIButtonBase
{

	private PopupPowerPanel m_power_tab_panel = null;
	[SerializeField] private PowerBase.PowerType m_power_type = PowerBase.PowerType.None;


	public PowerBase.PowerType power_type
	{
		get { return m_power_type; }
	}

	protected override void OnClick()
	{
		if (m_power_type != PowerBase.PowerType.None)
		{
			if (PuzzleGroupManager.IsInPlatinumPuzzle)
			{
				if (PowerManager.Instance.can_spend_currency_amount(power_type))
				{
					if (PowerManager.Instance.use_power(power_type))
					{
						SoundManager.play_sound_static(SoundItem.SoundEnum.USE_POWER, 0f);
					}
				}
				else 
				{
					SoundManager.play_sound_static(SoundItem.SoundEnum.GUESS_INCORRECT, 0f);
				}
			}
			else
			{
				// The popup is fetched once and cached; if the lookup returns null or another
				// popup type, it is tried again on the next click.
				if (m_power_tab_panel == null)
				{
					m_power_tab_panel = PopupUIManager.Instance.get_popup(PopupBase.PopupType.PowerPanel) as PopupPowerPanel;
				}
				if (m_power_tab_panel != null)
				{
					HintManager.Instance.try_close_misc_hint();
					m_power_tab_panel.show(power_type);
				}
			}
		}
	}
}
