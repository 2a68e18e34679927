using System;
using UnityEngine;

/// <summary>
/// Coins bought in the shop; the offer's value is how many.
/// </summary>
[IAPOfferActionName("Coins")]
public class IAPOfferCoins : IAPOfferActionConsumable
{
	[SerializeField]
	private int m_num_coins = 0;


	/// <summary>
	/// The value must be a whole number of coins above zero.
	/// </summary>
	public override bool initialize( string val )
	{
		return int.TryParse( val, out m_num_coins ) && m_num_coins > 0;
	}


	public override int get_num_consumables()
	{
		return m_num_coins;
	}


	public override void unlock_from_purchase()
	{
		PowerManager.Instance.change_currency_amount( m_num_coins, false, true );

		SoundManager.play_sound_static( SoundItem.SoundEnum.IAP_SUCCESSFUL );

		SaveSystem.save_game_state();
	}
}
