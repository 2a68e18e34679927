// The state of a purchase: Ongoing until the store answers, then Successful or Failed.
public enum TransactionResult
{
	Ongoing,
	Successful,
	Failed
}
