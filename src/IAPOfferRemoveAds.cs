/*
 * Keeps the purchased state of the "RemoveAds" offer in a saved flag and copies it into a static
 * that HasPurchased exposes. Both unlock paths go through unlock, which also tells AdSystem4Pics
 * to stop ads and refreshes the shop buttons.
 */
using System;
using UnityEngine;

[IAPOfferActionName("RemoveAds")]
public class IAPOfferRemoveAds : IAPOfferActionEntitlement
{
	private const string IAP_REMOVE_ADS_SAVE_KEY = "REMOVEADS::iap_purchased";


	#region Has Purchased Flags
	private static bool s_has_purchased = false;

	public static bool HasPurchased
	{
		get { return s_has_purchased; }
	}
	#endregion


	private void OnEnable()
	{
		// The save is read only in play mode; outside it the static flag keeps whatever value it
		// had.
		if( Application.isPlaying )
			s_has_purchased = SaveSystem.get_bool( IAP_REMOVE_ADS_SAVE_KEY, false );
	}


	public override bool initialize( string val )
	{
		// Any value is accepted, because this entitlement takes no parameter.
		return true;
	}


	/// <summary>
	/// Stops the banner and the regular interstitials, and removes the main screen's remove-ads and
	/// more-games buttons once that screen exists.
	/// </summary>
	public static void unlock()
	{
		SaveSystem.set_bool( IAP_REMOVE_ADS_SAVE_KEY, true );
		s_has_purchased = true;
		AdSystem4Pics.purchase_ad_disabler();
		GameUIManager.Instance.refresh_shop_iap_buttons();
		if( GameUIManager.MainScreen != null )
			GameUIManager.MainScreen.destroy_monetary_hud_buttons();
	}


	public override bool unlock_from_update()
	{
		unlock();
		return true;
	}


	public override string get_entitlement_description()
	{
		return "Remove Ads";
	}


	/// <summary>
	/// Unlike unlock_from_update, this also plays the purchase sound and writes the whole game
	/// state at once.
	/// </summary>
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
