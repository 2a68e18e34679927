/*
 * Class attribute holding the name that get_attribute_name returns and that IAPOffer uses as the
 * key when grouping rewards.
 */
using System;

[AttributeUsage(AttributeTargets.Class)]
public class IAPOfferActionNameAttribute : Attribute
{
	private string m_offer_name = string.Empty;

	public IAPOfferActionNameAttribute(string name) { m_offer_name = name; }
	public string OfferName { get { return m_offer_name; } }
}
