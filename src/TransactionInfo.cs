/// <summary>
/// Mutable transaction record whose Status the platform updates and IAPOffer polls every frame.
/// </summary>
public abstract class TransactionInfo : ITransactionInfo
{
	public TransactionResult Status { get; set; }
	public string ProductID { get; set; }
	public string Error { get; set; }
}
