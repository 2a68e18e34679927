using System;
using UnityEngine;

[IAPOfferActionName("NewBuyer")]
public class IAPOfferNewBuyer : IAPOfferActionEntitlement
{
	private const string IAP_NEW_BUYER_SAVE_KEY = "NEWBUYER::iap_purchased";


	#region Has Purchased Flags
	/// <summary>
	/// The new buyer bundle counts as both the ad remover and the wait remover wherever the game
	/// checks those.
	/// </summary>
	private static bool s_has_purchased = false;

	public static bool HasPurchased
	{
		get { return s_has_purchased; }
	}
	#endregion


	private void OnEnable()
	{
		if( Application.isPlaying )
			s_has_purchased = SaveSystem.get_bool( IAP_NEW_BUYER_SAVE_KEY, false );
	}


	/// <summary>
	/// This offer takes no parameter, so any value is accepted.
	/// </summary>
	public override bool initialize( string val )
	{
		return true;
	}


	/// <summary>
	/// Stops the ads as the ad remover does; the wait is removed through HasPurchased alone.
	/// </summary>
	public static void unlock()
	{
		SaveSystem.set_bool( IAP_NEW_BUYER_SAVE_KEY, true );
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
		return "New Buyer Bundle";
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
