using UnityEngine;

/// <summary>
/// Shows short messages to the player through the error popup it sits on. PopupUIManager calls
/// init when it creates that popup, which makes this the one instance.
/// </summary>
public abstract class PopupMessage : MonoBehaviour
{
	/// <summary>
	/// Seconds the no-internet message is meant to stay up.
	/// </summary>
	private const float NO_INTERNET_MESSAGE_DURATION = 2.0f;

	private static PopupMessage s_instance = null;

	/// <summary>
	/// Null until the error popup has been created.
	/// </summary>
	public static PopupMessage instance { get { return s_instance; } }

	public void init()
	{
		s_instance = this;
	}

	public void show_no_internet_message()
	{
		begin_show(PopupError.ERROR_NO_INTERNET, NO_INTERNET_MESSAGE_DURATION);
	}

	public abstract void begin_show(string message, float message_duration);
}
