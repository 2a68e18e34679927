// Stand-in for the Amazon in-app purchasing plugin (not the vendor's plugin): the SDK is available,
// no item is for sale (every requested sku comes back unavailable) and no purchase is ever paid; only
// a test's pay_next_purchase() makes the next purchase succeed. Answers arrive next frame on the main
// thread.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AmazonItem
{
	public string sku;
	public string price;
}

public class AmazonReceipt
{
	public string sku;
}

public static class AmazonIAP
{
	private static bool s_pay_next_purchase = false;

	/// <summary>
	/// Stand-in only: the next initiatePurchaseRequest is paid (purchaseSuccessfulEvent).
	/// </summary>
	public static void pay_next_purchase() { s_pay_next_purchase = true; }

	/// <summary>
	/// The SDK reports itself available (sandbox), then every sku comes back unavailable, with no items.
	/// </summary>
	public static void initiateItemDataRequest(string[] skus)
	{
		List<string> unavailable = new List<string>(skus);
		PlayerLoop.post(() =>
		{
			AmazonIAPManager.sdk_available(true);
			AmazonIAPManager.item_data_request_finished(unavailable, new List<AmazonItem>());
		});
	}

	public static void initiatePurchaseRequest(string sku)
	{
		if (s_pay_next_purchase)
		{
			s_pay_next_purchase = false;
			Debug.Log("AmazonIAP stand-in: purchase of " + sku + " paid");
			PlayerLoop.post(() => AmazonIAPManager.purchase_successful(new AmazonReceipt { sku = sku }));
		}
		else
		{
			Debug.Log("AmazonIAP stand-in: purchase of " + sku + " not paid");
			PlayerLoop.post(() => AmazonIAPManager.purchase_failed("Purchase of " + sku + " was not paid"));
		}
	}
}

public static class AmazonIAPManager
{
	public static event Action<bool> onSdkAvailableEvent;
	public static event Action<List<string>, List<AmazonItem>> itemDataRequestFinishedEvent;
	public static event Action<AmazonReceipt> purchaseSuccessfulEvent;
	public static event Action<string> purchaseFailedEvent;
#pragma warning disable CS0067 // the game listens; the item request never fails and nothing is restored here
	public static event Action itemDataRequestFailedEvent;
	public static event Action<List<string>, List<AmazonReceipt>> purchaseUpdatesRequestSuccessfulEvent;
#pragma warning restore CS0067

	internal static void sdk_available(bool sandbox_mode)
	{
		if (onSdkAvailableEvent != null)
		{
			onSdkAvailableEvent(sandbox_mode);
		}
	}

	internal static void item_data_request_finished(List<string> unavailable_skus, List<AmazonItem> items)
	{
		if (itemDataRequestFinishedEvent != null)
		{
			itemDataRequestFinishedEvent(unavailable_skus, items);
		}
	}

	internal static void purchase_successful(AmazonReceipt receipt)
	{
		if (purchaseSuccessfulEvent != null)
		{
			purchaseSuccessfulEvent(receipt);
		}
	}

	internal static void purchase_failed(string reason)
	{
		if (purchaseFailedEvent != null)
		{
			purchaseFailedEvent(reason);
		}
	}
}
