/*
 * Wraps one in-app purchase offer. It starts a purchase through the platform given to
 * set_iap_platform, then polls the returned transaction once per frame until it leaves Ongoing. On
 * success it runs every configured action's purchase unlock and raises the success event;
 * otherwise it raises the failure event with the transaction's error. Before reaching the platform
 * it rejects an empty offer ID, a disabled offer, or any action that refuses purchase, reporting
 * these through the same failure path. It also sums the actions' consumables and groups their
 * entitlement descriptions by each action's attribute name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class IAPOffer : MonoBehaviour
{
	private IIAPPlatform m_iap_platform;	// The platform implementation (iOS, Android, Amazon)
	[SerializeField] private bool m_enabled;	// Does the offer allow purchases?
	[SerializeField] private string m_name = string.Empty;
	[SerializeField] private string m_offer_id = string.Empty;
	[SerializeField] private List<IAPOfferAction> m_offer_actions = new List<IAPOfferAction>();	// The list of actions to execute upon purchase
	private string m_price = string.Empty;

	public event Action<IAPOffer> on_purchase_successful_event;
	public event Action<IAPOffer, string> on_purchase_failed_event;

	public string Name { get { return m_name; } }
	public string OfferID { get { return m_offer_id; } }
	public string Price { get { return m_price; } set { m_price = value; } }
	public bool OfferEnabled { get { return m_enabled; } set { m_enabled = value; } }

	public void set_iap_platform(IIAPPlatform platform)
	{
		m_iap_platform = platform;
	}

	/// <summary>
	/// set_iap_platform must have been called first, because m_iap_platform is dereferenced once
	/// the checks pass. Returns null when rejected locally; otherwise returns the platform's
	/// transaction that the coroutine watches.
	/// </summary>
	public ITransactionInfo purchase()
	{
		Metrics.track_event(new MetricEventData(this.Name, "Monetization", "IAP", "PurchaseInitiated"));

		if (string.IsNullOrEmpty(m_offer_id))
		{
			string message = "No offer ID found for IAPOffer " + this.Name;
			invoke_purchase_failed_event(message);
			return null;
		}
		else if (!available_for_purchase())
		{
			string message = "Offer " + this.Name + " ID " + this.OfferID + " unavailable for purchase";
			invoke_purchase_failed_event(message);
			return null;
		}

		ITransactionInfo transaction = m_iap_platform.make_purchase(m_offer_id);
		StartCoroutine(purchase_coroutine(transaction));
		return transaction;
	}

	/// <summary>
	/// Runs unlock before the success event, so listeners see the rewards already applied.
	/// </summary>
	private IEnumerator purchase_coroutine(ITransactionInfo info)
	{
		while (info.Status == TransactionResult.Ongoing)
		{
			yield return new WaitForEndOfFrame();	// Only run once per frame
		}

		if (info.Status == TransactionResult.Successful)
		{
			unlock();
			invoke_purchase_successful_event();
		}
		else
		{
			invoke_purchase_failed_event(info.Error);
		}
		yield break;
	}

	private void unlock()
	{
		foreach (IAPOfferAction action in m_offer_actions)
		{
			action.unlock_from_purchase();
		}
	}

	/// <summary>
	/// Returns true at the first entitlement action, so an offer holding only consumable actions
	/// returns false.
	/// </summary>
	public bool has_entitlements()
	{
		foreach (IAPOfferAction action in m_offer_actions)
		{
			IAPOfferActionEntitlement entitlement = action as IAPOfferActionEntitlement;
			if (entitlement != null)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Calls unlock_from_update only on entitlement actions, as used when restoring past purchases;
	/// consumable actions are skipped.
	/// </summary>
	public void unlock_entitlements()
	{
		foreach (IAPOfferAction action in m_offer_actions)
		{
			IAPOfferActionEntitlement entitlement = action as IAPOfferActionEntitlement;
			if (entitlement != null)
			{
				entitlement.unlock_from_update();
			}
		}
	}

	private void invoke_purchase_successful_event()
	{
		Metrics.track_event(new MetricEventData(this.Name, "Monetization", "IAP", "PurchaseCompleted"));	// Tracks all purchase sources

		if (on_purchase_successful_event != null)
		{
			on_purchase_successful_event(this);
		}
	}

	private void invoke_purchase_failed_event(string error)
	{
		Metrics.track_event(new MetricEventData(this.Name, "Monetization", "IAP", "PurchaseFailed", new Dictionary<string, string> { { "reason", error } }));
		if (on_purchase_failed_event != null)
		{
			on_purchase_failed_event(this, error);
		}
	}

	public bool available_for_purchase()
	{
		if (!this.OfferEnabled)
		{
			return false;
		}

		foreach (IAPOfferAction action in m_offer_actions)
		{
			if (!action.can_purchase())
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Sums quantities per attribute name: two actions named "Gems" with 50 and 25 give {"Gems":
	/// 75}. A zero quantity never creates a key, but it is still added to an existing one.
	/// </summary>
	public Dictionary<string, int> get_consumable_info()
	{
		Dictionary<string, int> reward_dict = new Dictionary<string, int>();

		foreach (IAPOfferAction action in m_offer_actions)
		{
			string name = action.get_attribute_name();
			int quantity = action.get_num_consumables();

			int existing_value = 0;
			if (reward_dict.TryGetValue(name, out existing_value))
			{
				existing_value += quantity;
				reward_dict[name] = existing_value;
			}
			else if (quantity != 0)
			{
				reward_dict.Add(name, quantity);
			}
		}
		return reward_dict;
	}

	/// <summary>
	/// A name is first added only when its description is non-empty. Later actions with the same
	/// name append their description even when it is empty.
	/// </summary>
	public Dictionary<string, List<string>> get_entitlement_info()
	{
		Dictionary<string, List<string>> entitlement_info = new Dictionary<string, List<string>>();

		foreach (IAPOfferAction action in m_offer_actions)
		{
			string name = action.get_attribute_name();
			string description = action.get_entitlement_description();

			List<string> existing_value = null;
			if (entitlement_info.TryGetValue(name, out existing_value))
			{
				existing_value.Add(description);
			}
			else if (!string.IsNullOrEmpty(description))
			{
				List<string> new_list = new List<string>();
				if (!string.IsNullOrEmpty(description)) { new_list.Add(description); }
				entitlement_info.Add(name, new_list);
			}
		}
		return entitlement_info;
	}
}
