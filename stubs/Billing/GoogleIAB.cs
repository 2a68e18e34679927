// Stand-in for the Google Play in-app billing plugin (not the vendor's plugin): billing is supported,
// the inventory lists the products asked for at the prices of Catalogue.json beside this file, and as
// owned what was paid and not consumed (GoogleIABOwned.txt in persistentDataPath, one product a line);
// no purchase is ever paid: only a test's pay_next_purchase() makes the next purchase succeed. Answers
// arrive as the plugin's do: on the main thread, next frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

public class GooglePurchase
{
	public string productId;
}

public class GoogleSkuInfo
{
	public string productId;
	public string price;
}

public static class GoogleIAB
{
	private static bool s_pay_next_purchase = false;
	private static string owned_file { get { return Path.Combine(Application.persistentDataPath, "GoogleIABOwned.txt"); } }

	private static List<string> owned() { return File.Exists(owned_file) ? new List<string>(File.ReadAllLines(owned_file)) : new List<string>(); }

	/// <summary>
	/// Stand-in only: the next purchaseProduct is paid (purchaseSucceededEvent) and the product is
	/// owned until it is consumed.
	/// </summary>
	public static void pay_next_purchase() { s_pay_next_purchase = true; }

	public static void init(string public_key)
	{
		PlayerLoop.post(GoogleIABManager.billing_supported);
	}

	public static void queryInventory(string[] skus)
	{
		Dictionary<string, string> prices = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Billing", "Catalogue.json")));
		List<GooglePurchase> purchases = owned().ConvertAll(sku => new GooglePurchase { productId = sku });
		List<GoogleSkuInfo> details = new List<string>(skus).FindAll(prices.ContainsKey).ConvertAll(sku => new GoogleSkuInfo { productId = sku, price = prices[sku] });
		PlayerLoop.post(() => GoogleIABManager.query_inventory_succeeded(purchases, details));
	}

	public static void purchaseProduct(string sku)
	{
		if (s_pay_next_purchase)
		{
			s_pay_next_purchase = false;
			File.AppendAllLines(owned_file, new[] { sku });
			Debug.Log("GoogleIAB stand-in: purchase of " + sku + " paid");
			PlayerLoop.post(() => GoogleIABManager.purchase_succeeded(new GooglePurchase { productId = sku }));
		}
		else
		{
			Debug.Log("GoogleIAB stand-in: purchase of " + sku + " not paid");
			PlayerLoop.post(() => GoogleIABManager.purchase_failed("Purchase of " + sku + " was not paid"));
		}
	}

	public static void consumeProduct(string sku)
	{
		List<string> kept = owned();
		if (kept.Remove(sku))
		{
			File.WriteAllLines(owned_file, kept);
			PlayerLoop.post(() => GoogleIABManager.consume_succeeded(new GooglePurchase { productId = sku }));
		}
		else
		{
			PlayerLoop.post(() => GoogleIABManager.consume_failed(sku + " is not owned"));
		}
	}

	public static void consumeProducts(string[] skus)
	{
		foreach (string sku in skus)
		{
			consumeProduct(sku);
		}
	}
}

public static class GoogleIABManager
{
	public static event Action billingSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string> purchaseFailedEvent;
	public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;
#pragma warning disable CS0067 // the game listens; billing is always supported and the query never fails here
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<string> queryInventoryFailedEvent;
#pragma warning restore CS0067

	internal static void billing_supported()
	{
		if (billingSupportedEvent != null)
		{
			billingSupportedEvent();
		}
	}

	internal static void query_inventory_succeeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
	{
		if (queryInventorySucceededEvent != null)
		{
			queryInventorySucceededEvent(purchases, skus);
		}
	}

	internal static void purchase_succeeded(GooglePurchase purchase)
	{
		if (purchaseSucceededEvent != null)
		{
			purchaseSucceededEvent(purchase);
		}
	}

	internal static void purchase_failed(string error)
	{
		if (purchaseFailedEvent != null)
		{
			purchaseFailedEvent(error);
		}
	}

	internal static void consume_succeeded(GooglePurchase purchase)
	{
		if (consumePurchaseSucceededEvent != null)
		{
			consumePurchaseSucceededEvent(purchase);
		}
	}

	internal static void consume_failed(string error)
	{
		if (consumePurchaseFailedEvent != null)
		{
			consumePurchaseFailedEvent(error);
		}
	}
}
