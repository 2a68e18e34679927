/// <summary>
/// The maker's apps that the game promotes. None and NONE are the same value: no known app.
/// </summary>
public enum AppType
{
	None = 0,
	NONE = None,
	CoinDozer
}
