/*
 * Amazon store backend. init subscribes to the Amazon IAP manager events and requests item data
 * for every offer ID. Initialization succeeds only after both the SDK-available callback and the
 * item data response have arrived, in either order, while a failed data request reports that
 * purchases are unavailable. Item prices are copied onto matching offers, and purchase-update
 * receipts re-unlock the entitlements of the offers they name. Purchase results are passed to the
 * base class, which settles the active transaction.
 */
using System.Collections.Generic;
using UnityEngine;

public class TransactionInfoAmazon : TransactionInfo
{
}

public class IAPPlatformAmazon : IAPPlatformImpl<TransactionInfoAmazon>
{
	private bool m_sdk_inited = false;
	private bool m_data_request_received = false;

	/// <summary>
	/// The handlers are attached before the data request is sent, so its result events reach them.
	/// </summary>
	public override void init()
	{
		AmazonIAPManager.onSdkAvailableEvent += purchase_enabled_event;
		AmazonIAPManager.purchaseSuccessfulEvent += purchase_successful_event;
		AmazonIAPManager.purchaseFailedEvent += purchase_failed_event;
		AmazonIAPManager.itemDataRequestFinishedEvent += data_request_finished;
		AmazonIAPManager.itemDataRequestFailedEvent += data_request_failed;
	    AmazonIAPManager.purchaseUpdatesRequestSuccessfulEvent += purchase_updates_request_successful_event;

		string[] product_ids = IAPManager.Instance.get_all_offer_ids();
		AmazonIAP.initiateItemDataRequest(product_ids);
	}

	protected override void make_purchase_internal(TransactionInfoAmazon info)
	{
		AmazonIAP.initiatePurchaseRequest(info.ProductID);
	}

	private void purchase_enabled_event(bool sandbox_mode)
	{
        m_sdk_inited = true;
        try_init_platform();
	}

	private void purchase_successful_event(AmazonReceipt obj)
	{
		// Completes by SKU; the base class marks whatever transaction is active as successful.
		invoke_purchase_complete_event(obj.sku);
	}

	private void purchase_failed_event(string reason)
	{
		invoke_purchase_failed_event(m_active_transaction, reason);
	}

	private void data_request_finished(List<string> skus, List<AmazonItem> amazon_items)
	{
		foreach (AmazonItem item in amazon_items)
		{
			IAPOffer offer = IAPManager.Instance.get_offer_by_offer_id(item.sku);
			if (offer != null)
			{
				offer.Price = item.price;
			}
		}

        m_data_request_received = true;
        try_init_platform();
	}

	private void data_request_failed() { invoke_initialized_event(false); }

    private void purchase_updates_request_successful_event(List<string> revoked_skus, List<AmazonReceipt> receipts)
    {
        foreach (AmazonReceipt receipt in receipts)
        {
            IAPOffer offer = IAPManager.Instance.get_offer_by_offer_id(receipt.sku);
            if (offer != null)
            {
                offer.unlock_entitlements();
            }
        }
    }

    /// <summary>
    /// Called from both callbacks, so whichever arrives second reports success.
    /// </summary>
    private void try_init_platform()
    {
        if (m_sdk_inited && m_data_request_received)
        {
            invoke_initialized_event(true);
        }
    }
}
