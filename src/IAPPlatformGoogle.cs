/*
 * Google billing backend. init subscribes to billing events and starts billing with a key read
 * from AppIDs. Once billing is supported, it queries inventory for all offer IDs, and that query's
 * result completes initialization. The inventory result re-unlocks entitlements for owned offers,
 * copies prices onto offers, and consumes owned consumables. An entitlement purchase completes at
 * once, while a consumable purchase completes only when its consume succeeds.
 */
using System.Collections.Generic;
using UnityEngine;

public class TransactionInfoGoogle : TransactionInfo
{
}

public class IAPPlatformGoogle : IAPPlatformImpl<TransactionInfoGoogle>
{
	public override void init()
	{
		GoogleIABManager.billingSupportedEvent += billing_supported_event;
		GoogleIABManager.billingNotSupportedEvent += billing_not_supported_event;
		GoogleIABManager.queryInventorySucceededEvent += query_inventory_succeeded_event;
		GoogleIABManager.queryInventoryFailedEvent += query_inventory_failed_event;
		GoogleIABManager.purchaseSucceededEvent += purchase_succeeded_event;
		GoogleIABManager.purchaseFailedEvent += purchase_failed_event;
		GoogleIABManager.consumePurchaseSucceededEvent += consume_succeeded_event;
		GoogleIABManager.consumePurchaseFailedEvent += consume_failed_event;

		string encoded_key = AppIDs.get_string_id(ValidAppIDs.AndroidPublicKey);
		GoogleIAB.init(encoded_key);
	}

	protected override void make_purchase_internal(TransactionInfoGoogle info)
	{
		GoogleIAB.purchaseProduct(info.ProductID);
	}

	private void billing_supported_event()
	{
		string[] product_ids = IAPManager.Instance.get_all_offer_ids();
		GoogleIAB.queryInventory(product_ids);
	}

	private void billing_not_supported_event(string reason)
	{
		invoke_initialized_event(false);
	}

	private void query_inventory_succeeded_event(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
	{
		// We'll consume consumables on query so we can execute the reward action for each found product_id

		List<string> consumable_ids = new List<string>();
		// Handle purchases
		foreach (GooglePurchase purchase in purchases)
		{
			IAPOffer offer = IAPManager.Instance.get_offer_by_offer_id(purchase.productId);
			if (offer != null)
			{
				// Consumables don't have entitlements, so no need to store their info; just consume them upon successful query
				if (offer.has_entitlements())
				{
					offer.unlock_entitlements();
				}
				else
				{
					consumable_ids.Add(purchase.productId);
				}
			}
		}

		// Handle prices
		foreach (GoogleSkuInfo sku_info in skus)
		{
			IAPOffer offer = IAPManager.Instance.get_offer_by_offer_id(sku_info.productId);
			if (offer != null)
			{
				offer.Price = sku_info.price;
			}
		}

		if (consumable_ids.Count > 0)
		{
			GoogleIAB.consumeProducts(consumable_ids.ToArray());
		}

		// Reports success at once, even while the consume requests sent above are still pending.
		invoke_initialized_event(true);
	}

	private void query_inventory_failed_event(string reason)
	{
		invoke_initialized_event(false);
	}

	private void purchase_succeeded_event(GooglePurchase purchase)
	{
		IAPOffer offer = IAPManager.Instance.get_offer_by_offer_id(purchase.productId);
		if (offer != null)
		{
			if (offer.has_entitlements())
			{
				invoke_purchase_complete_event(purchase.productId);
			}
			else
			{
				// Completion waits for consume_succeeded_event; if the consume fails,
				// consume_failed_event fails the active transaction.
				GoogleIAB.consumeProduct(purchase.productId);
			}
		}
		else
		{
			// An unknown product fails the active transaction, because m_active_transaction itself
			// is passed as the transaction to fail.
			string message = "IAPPlatformGoogle received a purchase_succeeded_event for " + purchase.productId + " but it did not exist!";
            invoke_purchase_failed_event(m_active_transaction, message);
		}
	}

	private void purchase_failed_event(string error)
	{
        invoke_purchase_failed_event(m_active_transaction, error);
	}

	private void consume_succeeded_event(GooglePurchase purchase)
	{
		if (m_active_transaction != null)
		{
			invoke_purchase_complete_event(purchase.productId);
		}
		else
		{
			// Currently event subscribed to only purchases, if there is no offer then we received
			// a delayed notification from a query intialization for an old consumable
		}
	}

	/// <summary>
	/// A consume failure fails a purchase only while one is active; otherwise it is dropped.
	/// </summary>
	private void consume_failed_event(string error)
	{
		if (m_active_transaction != null)
		{
			invoke_purchase_failed_event(m_active_transaction, error);
		}
		else
		{
		}
	}
}
