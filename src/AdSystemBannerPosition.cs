/// <summary>
/// Where the banner goes. Bottom is first, so it is the position used until
/// AdSystem.set_banner_position is called.
/// </summary>
public enum AdSystemBannerPosition
{
	Bottom,
	Top
}
