/*
 * Consumable actions never unlock on restore and have no entitlement description; both overrides
 * are sealed.
 */
using UnityEngine;

public abstract class IAPOfferActionConsumable : IAPOfferAction
{
	public sealed override bool unlock_from_update() { return false; }
	public sealed override string get_entitlement_description() { return string.Empty; }
}
