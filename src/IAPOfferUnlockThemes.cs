/*
 * Entitlement that buys all themes at once, remembered through a save key and a static flag that
 * OnEnable loads during play and unlock sets.
 */
using System;
using UnityEngine;

[IAPOfferActionName("Themes")]
public class IAPOfferUnlockThemes : IAPOfferActionEntitlement
{
	private const string IAP_THEME_SAVE_KEY = "THEME::iap_purchased";


	#region Has Purchased Flags
	private static bool s_has_purchased = false;

	public static bool HasPurchased
	{
		get { return s_has_purchased; }
	}
	#endregion


	private void OnEnable()
	{
		if( Application.isPlaying )
			s_has_purchased = SaveSystem.get_bool( IAP_THEME_SAVE_KEY, false );
	}


	public override bool initialize( string val )
	{
		return true;
	}


	/// <summary>
	/// Called from both the purchase and update paths; the theme purchase, save flag and shop
	/// refresh happen here, while the sound and state save are left to unlock_from_purchase.
	/// </summary>
	public static void unlock()
	{
		ThemeManager.buy_all_themes();
		SaveSystem.set_bool( IAP_THEME_SAVE_KEY, true );
		s_has_purchased = true;
		GameUIManager.Instance.refresh_shop_iap_buttons();
	}


	public override bool unlock_from_update()
	{
		unlock();
		return true;
	}


	public override string get_entitlement_description()
	{
		return "Unlock All Themes";
	}


	public override void unlock_from_purchase()
	{
		unlock();
		
		SoundManager.play_sound_static( SoundItem.SoundEnum.IAP_SUCCESSFUL );
		
		SaveSystem.save_game_state();
	}


	protected override bool is_entitlement_unlocked()
	{
		return s_has_purchased;
	}
}
