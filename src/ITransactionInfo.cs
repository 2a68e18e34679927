/// <summary>
/// One purchase as the platform reports it: which product, how it went, and why it failed.
/// </summary>
public interface ITransactionInfo
{
	TransactionResult Status { get; }
	string ProductID { get; }
	/// <summary>
	/// The failure reason; set only when Status is Failed.
	/// </summary>
	string Error { get; }
}
