/*
 * Shared platform base. make_purchase builds a transaction of the platform's type and accepts it
 * only when no other is active and initialization reported purchases as available. Subclasses send
 * the store request in make_purchase_internal and later call the complete or failed helper. Those
 * helpers raise the events, then settle and clear the active transaction so the next purchase can
 * start.
 */
using System;
using UnityEngine;

public abstract class IAPPlatformImpl<T> : IIAPPlatform where T : TransactionInfo, new()
{
	protected T m_active_transaction;

	public event Action on_initialized_event;
	public event Action<string> on_purchase_complete_event;
	public event Action<string> on_purchase_failed_event;
	public event Action<string> on_purchase_initiated_event;

	public bool ReadyForPurchases { get; protected set; }
	public bool Initialized { get; protected set; }
	public ITransactionInfo OngoingTransaction { get { return m_active_transaction; } }

	public abstract void init();
	/// <summary>
	/// Checks run in this order: a transaction already active, purchases unavailable, not
	/// initialized. A rejected transaction is never stored as active.
	/// </summary>
	public ITransactionInfo make_purchase(string product_id)
	{
		T new_transaction = new T();
		new_transaction.Status = TransactionResult.Ongoing;
		new_transaction.ProductID = product_id;

		if (m_active_transaction != null)
		{
			invoke_purchase_failed_event(new_transaction, "A transaction was already active; only one transaction can be queued at a time");
		}
		else if (!this.ReadyForPurchases)
		{
			invoke_purchase_failed_event(new_transaction, "A transaction was queued when purchases were unavailable");
		}
		else if (!this.Initialized)
		{
			invoke_purchase_failed_event(new_transaction, "A transaction was queued when the IAPPlatformImpl was not initialized");
		}
		else
		{
			// Stored before the store request, so callbacks fired during make_purchase_internal
			// find it.
			m_active_transaction = new_transaction;
			invoke_purchase_initiated_event(product_id);
			make_purchase_internal(new_transaction);
		}

		return new_transaction;
	}
	protected abstract void make_purchase_internal(T info);
	public virtual void restore_transactions() { }

	protected virtual void invoke_initialized_event(bool can_make_purchases)
	{
		this.ReadyForPurchases = can_make_purchases;
		this.Initialized = true;

		if (on_initialized_event != null)
		{
			on_initialized_event();
		}
	}

	/// <summary>
	/// Listeners run before the transaction is settled, and sku is not compared with the active
	/// transaction's ProductID.
	/// </summary>
	protected virtual void invoke_purchase_complete_event(string sku)
	{
		if (on_purchase_complete_event != null)
		{
			on_purchase_complete_event(sku);
		}

		if (m_active_transaction != null)
		{
			m_active_transaction.Status = TransactionResult.Successful;
			m_active_transaction = null;
		}
	}

	protected virtual void invoke_purchase_failed_event(TransactionInfo failed_info, string reason)
	{
		if (on_purchase_failed_event != null)
		{
			on_purchase_failed_event(reason);
		}

		// Only the active transaction is changed; an empty reason is stored as "Unknown Error".
		if (m_active_transaction != null && m_active_transaction == failed_info)
		{
			m_active_transaction.Status = TransactionResult.Failed;
			m_active_transaction.Error = reason != string.Empty ? reason : "Unknown Error";
			m_active_transaction = null;
		}
	}

	protected virtual void invoke_purchase_initiated_event(string sku)
	{
		if (on_purchase_initiated_event != null)
		{
			on_purchase_initiated_event(sku);
		}
	}
}
