/*
 * Base for sales that switch groups of offers, looked up by name through IAPManager. activate
 * disables the offers in m_sales_to_disable and enables those in m_sales_to_enable; deactivate
 * does the reverse. Each then calls its subclass hook. Nothing changes, and the hook is not
 * called, when a name fails to resolve or an offer appears in both lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class IAPSale : MonoBehaviour, IIAPSale
{
	[SerializeField] private string m_sale_name;
	[SerializeField] private List<string> m_sales_to_disable = new List<string>();		// Sales to disable during activation
	[SerializeField] private List<string> m_sales_to_enable = new List<string>();		// Sales to enable during activation
	
	public string SaleName { get { return m_sale_name; } }
	public void activate()
	{
		List<IAPOffer> offers_to_enable_list = null;
		List<IAPOffer> offers_to_disable_list = null;
		if (!names_to_offers(out offers_to_disable_list, out offers_to_enable_list))
		{
			return;
		}

		foreach (IAPOffer offer in offers_to_disable_list)
		{
			offer.OfferEnabled = false;
		}

		foreach (IAPOffer offer in offers_to_enable_list)
		{
			offer.OfferEnabled = true;
		}

		activate_internal();
	}

	public void deactivate()
	{
		List<IAPOffer> offers_to_enable_list = null;
		List<IAPOffer> offers_to_disable_list = null;
		if (!names_to_offers(out offers_to_disable_list, out offers_to_enable_list))
		{
			return;
		}

		// Sets these offers to enabled whatever their state was before activation.
		foreach (IAPOffer offer in offers_to_disable_list)
		{
			offer.OfferEnabled = true;
		}

		foreach (IAPOffer offer in offers_to_enable_list)
		{
			offer.OfferEnabled = false;
		}

		deactivate_internal();
	}

	public abstract bool should_activate();
	protected abstract void activate_internal();
	protected abstract void deactivate_internal();

	/// <summary>
	/// Both out lists stay null on failure. For example, disable ["A","B"] and enable ["B"] resolve
	/// to a shared offer B, so the intersection is non-empty and the method returns false.
	/// </summary>
	private bool names_to_offers(out List<IAPOffer> offers_to_disable, out List<IAPOffer> offers_to_enable)
	{
		offers_to_enable = null;
		offers_to_disable = null;

		List<IAPOffer> offers_to_disable_list = m_sales_to_disable.Select(x => IAPManager.Instance.get_offer_by_name(x)).ToList();
		if (offers_to_disable_list.Contains(null))
		{
			int index = offers_to_disable_list.IndexOf(null);
			return false;
		}

		List<IAPOffer> offers_to_enable_list = m_sales_to_enable.Select(x => IAPManager.Instance.get_offer_by_name(x)).ToList();
		if (offers_to_enable_list.Contains(null))
		{
			int index = offers_to_enable_list.IndexOf(null);
			return false;
		}

		// check for offers contained in both disable and enable
		IEnumerable<IAPOffer> intersection = offers_to_disable_list.Intersect(offers_to_enable_list);
		if (intersection.Count() > 0)
		{
			foreach (IAPOffer offer in intersection)
			{
			}
			return false;
		}

		offers_to_disable = offers_to_disable_list;
		offers_to_enable = offers_to_enable_list;
		return true;
	}
}

/// <summary>
/// Class attribute storing a sale name given at construction.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class IAPSaleNameAttribute : Attribute
{
	private string m_sale_name = string.Empty;

	public IAPSaleNameAttribute(string name) { m_sale_name = name; }
	public string SaleName { get { return m_sale_name; } }
}
