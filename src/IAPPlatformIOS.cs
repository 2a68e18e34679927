/*
 * iOS backend whose init, purchase and restore steps have empty bodies. restore_transactions
 * begins restoring at once when no transaction is active. Otherwise it starts a coroutine through
 * CoroutineManager that checks once per frame and begins the restore as soon as the active
 * transaction clears.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TransactionInfoIOS : TransactionInfo
{
}

public class IAPPlatformIOS : IAPPlatformImpl<TransactionInfoIOS>
{
	public override void init()
	{
	}

	public override void restore_transactions()
	{
		if (m_active_transaction == null)
		{
			// begin restore transactions on iOS platform
			begin_restore_transactions();
		}
		else
		{
			CoroutineManager.Instance.start_coroutine(this, "wait_for_transaction_to_finish", wait_for_transaction_to_finish());
		}
	}

	private IEnumerator wait_for_transaction_to_finish()
	{
		while (true)
		{
			if (m_active_transaction == null)
			{
				// begin restore transactions on iOS platform
				begin_restore_transactions();
				yield break;
			}

			yield return new WaitForEndOfFrame();
		}
	}

	private void begin_restore_transactions()
	{
	}

	protected override void make_purchase_internal(TransactionInfoIOS info)
	{
	}
}
