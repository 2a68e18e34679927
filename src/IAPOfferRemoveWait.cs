/*
 * Keeps the purchased state of the "RemoveWait" offer in a saved flag and copies it into a static
 * that HasPurchased exposes. Unlocking sets both and refreshes the shop buttons, but leaves the
 * ads alone.
 */
using System;
using UnityEngine;

[IAPOfferActionName("RemoveWait")]
public class IAPOfferRemoveWait : IAPOfferActionEntitlement
{
	private const string IAP_REMOVE_WAIT_SAVE_KEY = "REMOVEWAIT::iap_purchased";


	#region Has Purchased Flags
	/// <summary>
	/// Once set, groups completed from then on start no unlock timer; timers already running keep
	/// going.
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
			s_has_purchased = SaveSystem.get_bool( IAP_REMOVE_WAIT_SAVE_KEY, false );
	}


	/// <summary>
	/// Any value is accepted, because this offer takes no parameter.
	/// </summary>
	public override bool initialize( string val )
	{
		return true;
	}


	public static void unlock()
	{
		SaveSystem.set_bool( IAP_REMOVE_WAIT_SAVE_KEY, true );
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
		return "Remove Wait Times";
	}


	/// <summary>
	/// Adds the purchase sound and an immediate game-state save to unlock; the update path unlocks
	/// without them.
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
