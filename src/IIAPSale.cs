/// <summary>
/// A sale as IAPManager.CurrentSale hands it out; IAPSale is the implementation.
/// </summary>
public interface IIAPSale
{
	string SaleName { get; }
	/// <summary>
	/// Switches the sale's offers on and the offers it replaces off.
	/// </summary>
	void activate();
	/// <summary>
	/// Undoes activate.
	/// </summary>
	void deactivate();
	/// <summary>
	/// True while the sale ought to run.
	/// </summary>
	bool should_activate();
}
