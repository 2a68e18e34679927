using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

/// <summary>
/// The ad network adapters this build has. They are components of the AdSystem object: an adapter
/// already there (e.g. an InternalBanner with its banners set in a view) is used, any other is added.
/// </summary>
public class AdSystemConfig
{
	private const string AD_SYSTEM_MANAGER_NAME = "AdSystem";

	/// <summary>
	/// In the order AdSystemCore looks for a network: AdMob, MoPub, InMobi, Chartboost, PlayHaven,
	/// Flurry, iAd, InternalBanner (PlayHaven and Flurry only when GC_PLAY_HAVEN and GC_FLURRY are
	/// defined). The AdSystem object must exist.
	/// </summary>
	public static ReadOnlyCollection<AdWrapperBase> AdSDKs
	{
		get
		{
			GameObject ad_system = GameObject.Find(AD_SYSTEM_MANAGER_NAME);
			List<AdWrapperBase> sdks = new List<AdWrapperBase>();
			sdks.Add(get_or_add<AdMobAdapter>(ad_system));
			sdks.Add(get_or_add<MoPubAdapter>(ad_system));
			sdks.Add(get_or_add<InMobiAdapter>(ad_system));
			sdks.Add(get_or_add<ChartboostAdapter>(ad_system));
#if GC_PLAY_HAVEN
			sdks.Add(get_or_add<PlayHavenAdapter>(ad_system));
#endif
#if GC_FLURRY
			sdks.Add(get_or_add<FlurryAdapter>(ad_system));
#endif
			sdks.Add(get_or_add<IAdAdapter>(ad_system));
			sdks.Add(get_or_add<InternalBanner>(ad_system));
			return sdks.AsReadOnly();
		}
	}

	private static T get_or_add<T>(GameObject ad_system) where T : AdWrapperBase
	{
		T sdk = ad_system.GetComponent<T>();
		if (sdk == null)
		{
			sdk = ad_system.AddComponent<T>();
		}
		return sdk;
	}
}
