/// <summary>
/// The offers the game picks by name in code. Each is looked up on the IAPManager object on every
/// read, and is null when that object holds no offer of the name.
/// </summary>
public static class IAPIDs
{
	private const string AD_DISABLER_OFFER_NAME = "Ad Disabler";
	private const string BUY_ALL_THEMES_OFFER_NAME = "Buy Themes";
	private const string COINS_TIER_2_SALE_OFFER_NAME = "Coins Tier 2 Sale";
	private const string NEW_BUYER_OFFER_NAME = "New Buyer";
	private const string WAIT_DISABLER_OFFER_NAME = "Wait Disabler";
	private const string WAIT_DISABLER_2_OFFER_NAME = "Wait Disabler2";
	private const string WAIT_DISABLER_3_OFFER_NAME = "Wait Disabler3";
	private const string WAIT_DISABLER_4_OFFER_NAME = "Wait Disabler4";

	public static IAPOffer IAPAdDisabler { get { return IAPManager.Instance.get_offer_by_name(AD_DISABLER_OFFER_NAME); } }
	public static IAPOffer IAPBuyAllThemes { get { return IAPManager.Instance.get_offer_by_name(BUY_ALL_THEMES_OFFER_NAME); } }
	/// <summary>
	/// The coin offer shown while a sale runs.
	/// </summary>
	public static IAPOffer IAPCoinsTier2SaleID { get { return IAPManager.Instance.get_offer_by_name(COINS_TIER_2_SALE_OFFER_NAME); } }
	public static IAPOffer IAPNewBuyerIAP { get { return IAPManager.Instance.get_offer_by_name(NEW_BUYER_OFFER_NAME); } }
	/// <summary>
	/// The default wait remover; 2 to 4 are the ones used when the RemoveWaitTimeCost case study's
	/// parameter is 1 to 3.
	/// </summary>
	public static IAPOffer IAPWaitDisabler { get { return IAPManager.Instance.get_offer_by_name(WAIT_DISABLER_OFFER_NAME); } }
	public static IAPOffer IAPWaitDisabler2 { get { return IAPManager.Instance.get_offer_by_name(WAIT_DISABLER_2_OFFER_NAME); } }
	public static IAPOffer IAPWaitDisabler3 { get { return IAPManager.Instance.get_offer_by_name(WAIT_DISABLER_3_OFFER_NAME); } }
	public static IAPOffer IAPWaitDisabler4 { get { return IAPManager.Instance.get_offer_by_name(WAIT_DISABLER_4_OFFER_NAME); } }
}
