using UnityEngine;


public class SalesManager : MonoBehaviour
{
	/// <summary>
	/// At start the sales are checked, so a sale that is due activates.
	/// </summary>
	private void Start()
	{
		IAPManager.Instance.process_sales();
	}

	/*
	 * Returns null if there is not current offer
	*/
	public static IAPOffer CurrentSaleOffer
	{
		get
		{
			IAPOffer currentOffer = null;
			// Any active sale maps to the same coin tier 2 sale offer.
			if (IAPManager.Instance.CurrentSale != null)
				currentOffer = IAPIDs.IAPCoinsTier2SaleID;

			return currentOffer;
		}
	}
}
