using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// One local notification the game can schedule. The components live under the
/// NotificationsManager object, which reads them when the game goes to the background.
/// </summary>
public abstract class Notification : MonoBehaviour
{
	/// <summary>
	/// Tells this notification apart; a notification scheduled again under the same name replaces
	/// the earlier one.
	/// </summary>
	public abstract string Name { get; }

	/// <summary>
	/// Whether it should be scheduled now, from the game's current state.
	/// </summary>
	public abstract bool Schedulable { get; }

	public virtual string AlertTitleText { get { return string.Empty; } }

	public abstract string AlertBodyText { get; }

	/// <summary>
	/// The status bar text shown as the notification arrives.
	/// </summary>
	public abstract string TickerText { get; }

	/// <summary>
	/// The text of the button that opens the game, on devices that show one; not sent to the
	/// Android plugin.
	/// </summary>
	public virtual string AlertActionText { get { return string.Empty; } }

	/// <summary>
	/// Given back to process_notification when the game is started from this notification; null for
	/// none.
	/// </summary>
	public abstract Hashtable CustomData { get; }

	public abstract DateTime FireTime { get; }

	/// <summary>
	/// Called at start when the game was started from this notification, with its custom data.
	/// </summary>
	public abstract void process_notification(Hashtable custom_data);
}
