/*
 * Entitlement that unlocks one theme, chosen by an index parsed from the offer's configuration
 * string. Purchase state is kept per theme in a static array shared by all instances. OnEnable
 * loads it from save data during play and unlock sets it, so is_entitlement_unlocked reports the
 * slot for whichever index this instance holds.
 */
using System;
using UnityEngine;

[IAPOfferActionName("Theme")]
public class IAPOfferSingleTheme : IAPOfferActionEntitlement
{
	private const string IAP_THEME_SAVE_KEY = "THEME::single_theme_iap_purchased";

	[SerializeField]
	private int m_theme_to_unlock;


	#region Has Purchased Flags - One Per Theme
	private static bool[] s_has_purchased = new bool[6];
	#endregion


	private void OnEnable()
	{
		if( Application.isPlaying )
			s_has_purchased[m_theme_to_unlock] = SaveSystem.get_bool( IAP_THEME_SAVE_KEY + "_" + m_theme_to_unlock, false );
	}


	public override bool initialize( string val )
	{
		// Accepts only integers 0 to 5, matching the six slots of s_has_purchased; "3" passes,
		// while "6" or "x" fails.
		return int.TryParse( val, out m_theme_to_unlock ) && 0 <= m_theme_to_unlock && m_theme_to_unlock < 6;
	}


	public static void unlock( int val )
	{
		ThemeManager.buy_theme( ThemeManager.get_theme( val ) );
		SaveSystem.set_bool( IAP_THEME_SAVE_KEY + "_" + val, true );
		s_has_purchased[val] = true;
	}


	public override bool unlock_from_update()
	{
		unlock( m_theme_to_unlock );
		return true;
	}


	public override string get_entitlement_description()
	{
		return "Unlock This Theme";
	}


	public override void unlock_from_purchase()
	{
		unlock( m_theme_to_unlock );
		ThemeManager.set_current_theme( ThemeManager.get_theme( m_theme_to_unlock ) );
		SoundManager.play_sound_static( SoundItem.SoundEnum.IAP_SUCCESSFUL );
		
		SaveSystem.save_game_state();
	}


	protected override bool is_entitlement_unlocked()
	{
		return s_has_purchased[m_theme_to_unlock];
	}
}
