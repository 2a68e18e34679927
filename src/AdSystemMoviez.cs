using UnityEngine;

public class AdSystemMoviez : AdSystem4Pics
{
	public const string MOVIEZ_AD_DISABLER_PURCHASED = "AdSystem::MoviezAdDisablerPurchased";

    /// <summary>
    /// Builds the profile name from the store: "Moviez.Amazon", "Moviez.GooglePlay",
    /// "Moviez.iPhone", or plain "Moviez" elsewhere.
    /// </summary>
    protected override void refresh_ad_profile()
    {
		string adp = "Moviez";
		if (Platforms.platform == Platform.ANDROID)
		{
			if (Platforms.IsAmazon)
			{
				adp += ".Amazon";
			}
			else
			{
				adp += ".GooglePlay";
			}
		}
		else if (Platforms.IsiOS)
		{
			adp += ".iPhone";
		}
	
        AdSystem.request_profile(adp);
    }
}
