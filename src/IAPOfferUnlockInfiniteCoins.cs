/*
 * Entitlement for infinite coins, with no configuration to parse. A static flag, loaded from save
 * data when the component is enabled during play and set by unlock, answers both HasPurchased and
 * is_entitlement_unlocked.
 */
using System;
using UnityEngine;

[IAPOfferActionName("InfiniteCoins")]
public class IAPOfferUnlockInfiniteCoins : IAPOfferActionEntitlement
{
	private const string IAP_INFINITE_COINS_SAVE_KEY = "INFINITECOINS::iap_purchased";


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
			s_has_purchased = SaveSystem.get_bool( IAP_INFINITE_COINS_SAVE_KEY, false );
	}


	public override bool initialize( string val )
	{
		return true;
	}


	/// <summary>
	/// Shared by the purchase and update paths: it records the save flag, refreshes the shop
	/// buttons and turns on infinite coins, while only the purchase path plays the sound and saves
	/// state.
	/// </summary>
	public static void unlock()
	{
		SaveSystem.set_bool( IAP_INFINITE_COINS_SAVE_KEY, true );
		s_has_purchased = true;
		GameUIManager.Instance.refresh_shop_iap_buttons();
		PowerManager.Instance.InfiniteCoinsEnabled = true;
	}


	public override bool unlock_from_update()
	{
		unlock();
		return true;
	}


	public override string get_entitlement_description()
	{
		return "Infinite Coins";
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
