/// <summary>
/// An interstitial network as AdSystemCore drives it. show and cache get the provider's placement id
/// from the profile; the network answers through the callbacks sent to the AdSystem object.
/// </summary>
public interface IInterstitial
{
	void show(string placement_alias);
	void cache(string placement_alias);
	void unpaused();
}
