using UnityEngine;

public class UtilityToolsAndroid
{
	/// <summary>
	/// Opens the store page at url, in the Amazon store when amazon is true.
	/// </summary>
	public static void openMarket(string url, bool amazon)
	{
		using (AndroidJavaClass market = new AndroidJavaClass("com.dalratec.GCMarketUtilities"))
		{
			market.CallStatic("open_market", url, amazon);
		}
	}
}
