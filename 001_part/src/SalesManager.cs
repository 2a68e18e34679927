using UnityEngine;


public class SalesManager : MonoBehaviour
{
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
