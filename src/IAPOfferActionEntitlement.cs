/*
 * Entitlement actions give no consumables and refuse purchase once already unlocked, so an owned
 * item can't be bought again.
 */
using UnityEngine;

public abstract class IAPOfferActionEntitlement : IAPOfferAction
{
	public sealed override bool can_purchase() { return !is_entitlement_unlocked(); }
	public sealed override int get_num_consumables() { return 0; }
	protected abstract bool is_entitlement_unlocked();
}
