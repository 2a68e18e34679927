/*
 * Timed popup that writes a given message into its error label, when one is assigned, before
 * showing; the constants hold common messages.
 */
using UnityEngine;

public class PopupError : PopupTimed {
	public const string ERROR_NO_INTERNET = "Internet Connection Required";
	public const string ERROR_BILLING_NOT_AVAILABLE = "Billing is not yet available.";
	public const string ERROR_TWITTER_LOGIN = "We're sorry. Twitter has had an error logging in.";
	
	#region Serialized fields
    
	[SerializeField]
	private UILabel m_error_label;
	
	#endregion
	
	public void show(string error_message) {
		if (m_error_label) {
			m_error_label.text = error_message;
		}
		show();
	}
}
