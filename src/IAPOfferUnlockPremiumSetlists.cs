/*
 * Entitlement that unlocks every premium puzzle group, tracked by a save key and a static flag
 * that OnEnable loads during play. unlock does the work for both the purchase and update paths,
 * then raises s_purchase_completed_event.
 */
using System;
using UnityEngine;

[IAPOfferActionName("Setlists")]
public class IAPOfferUnlockPremiumSetlists : IAPOfferActionEntitlement
{
	/// <summary>
	/// Fired when the purchase has been completed.
	/// </summary>
	public static event Action s_purchase_completed_event;


	private const string IAP_SETLISTS_SAVE_KEY = "SETLISTS::iap_purchased";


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
			s_has_purchased = SaveSystem.get_bool( IAP_SETLISTS_SAVE_KEY, false );
	}


	public override bool initialize( string val )
	{
		return true;
	}


	public static void unlock()
	{
		SaveSystem.set_bool( IAP_SETLISTS_SAVE_KEY, true );
		
		// Sounds are suppressed while the groups unlock and turned back on before the success
		// sound plays.
		SoundManager.SuppressSounds = true;
		PuzzleGroupManager.Instance.unlock_all_premium_groups();
		s_has_purchased = true;
		SoundManager.SuppressSounds = false;
		
		SoundManager.play_sound_static( SoundItem.SoundEnum.IAP_SUCCESSFUL );
		GameUIManager.Instance.refresh_shop_iap_buttons();
		
		// Raised last, after the flag is set and the shop buttons are refreshed, so handlers see
		// the unlocked state.
		if( s_purchase_completed_event != null )
			s_purchase_completed_event();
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
