/// <summary>
/// A banner network as AdSystemCore drives it. enable returns false when the network cannot put up a
/// banner now, and AdSystemCore then tries the next provider of the mediation.
/// </summary>
public interface IBanner
{
	bool enable(int refresh_frequency_in_sec, GCPluginUtilities.BANNER_POSITION position, string params_in);
	void disable();
	void show();
	void hide();
	void next();
}
