/*
 * Base for the actions an offer runs. Subclasses define purchase and restore unlocks, consumable
 * counts and entitlement descriptions, and may veto a purchase through can_purchase, which allows
 * it by default.
 */
using System;
using UnityEngine;

public abstract class IAPOfferAction : ScriptableObject
{
	public abstract bool initialize(string val);		// Additional construction constraints go here
	public abstract void unlock_from_purchase();			// Associated with purchase received message from store
	public virtual bool can_purchase() { return true; }	// Allow / disallow offer purchase
	public abstract int get_num_consumables();
	public abstract string get_entitlement_description();
	public abstract bool unlock_from_update();

	/// <summary>
	/// Reads the IAPOfferActionNameAttribute declared on the concrete type, without inherited
	/// attributes, and returns an empty string when it is absent.
	/// </summary>
	public string get_attribute_name()
	{
		Type attribute_type = this.GetType();
		object[] attribute_holder = attribute_type.GetCustomAttributes(typeof(IAPOfferActionNameAttribute), false);
		if (attribute_holder.Length != 1) { return string.Empty; }
		IAPOfferActionNameAttribute action_name_attribute = attribute_holder[0] as IAPOfferActionNameAttribute;
		return action_name_attribute.OfferName;
	}
}
