using System;

/// <summary>
/// A store's in-app purchase service as IAPManager and IAPOffer use it; IAPPlatformImpl is the
/// implementation.
/// </summary>
public interface IIAPPlatform
{
	/// <summary>
	/// Fires once init has finished, whether or not the store can take purchases.
	/// </summary>
	event Action on_initialized_event;
	/// <summary>
	/// Fires with the SKU of each purchase the store has completed.
	/// </summary>
	event Action<string> on_purchase_complete_event;
	/// <summary>
	/// Fires with the reason when a purchase fails or is refused.
	/// </summary>
	event Action<string> on_purchase_failed_event;
	/// <summary>
	/// Fires with the SKU when a purchase is handed to the store.
	/// </summary>
	event Action<string> on_purchase_initiated_event;

	bool ReadyForPurchases { get; }
	bool Initialized { get; }
	/// <summary>
	/// The purchase the store is working on, or null when there is none.
	/// </summary>
	ITransactionInfo OngoingTransaction { get; }

	void init();
	/// <summary>
	/// Starts buying the product and returns its transaction, whose Status leaves Ongoing when the
	/// store answers.
	/// </summary>
	ITransactionInfo make_purchase(string product_id);
	void restore_transactions();
}
