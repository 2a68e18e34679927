/*
 * Base for popups: show and dismiss toggle the object, track a dismissed flag and raise show and
 * dismiss events, with overridable hooks around each step.
 */
using System;
using UnityEngine;


public class PopupBase : MonoBehaviour {

	#region types

	public enum PopupType {
		None = -1,
		Success = 0,
		TryAgain = 1,
		Tutorial = 2,
		PowerPanel = 3,
		ErrorMessage = 4,
		LockedGroup = 5,
		TwitterConfirmation = 6,
		OutOfPuzzles = 7,
		ThemeMessage = 8,
		Sale = 9,
		PlatinumStartOrFinish = 10,	
		PlatinumModeLocked = 11,
		PlatinumModeExit = 12,
		PlatinumSuccess = 13,
		DownloadGroup = 14,
		SpecialIAP = 15,
		InternalCrossPromo = 16,
		PurchaseSpecialPuzzlePack = 17,
	}

	#endregion

	#region methods

	public virtual void init() { }

	public void show() {
		on_show_start ();
		gameObject.SetActive (true);
		m_dismissed = false;
		if (m_popup_show_event != null) {
			m_popup_show_event(this);
		}
		on_show_end ();
	}
	
	/// <summary>
	/// The flag is set before deactivating, so the OnDisable caused by SetActive(false) does not
	/// dismiss a second time.
	/// </summary>
	public void dismiss() {
		on_dismiss_start ();
		m_dismissed = true;
		if (m_popup_dismiss_event != null) {
			m_popup_dismiss_event(this);
		}
		gameObject.SetActive (false);
		on_dismiss_end ();
	}

	/// <summary>
	/// Destroys the object instead of hiding it and raises no dismiss event; the hooks still run.
	/// </summary>
	public void dismiss_and_destroy() {
		on_dismiss_start ();
		m_dismissed = true;
		Destroy (this.gameObject);
		on_dismiss_end ();
	}

	#endregion

	#region overrideable methods

	protected virtual void on_show_start() { }
	protected virtual void on_show_end() { }
	protected virtual void on_dismiss_start() { }
	protected virtual void on_dismiss_end() { }

	#endregion

	#region game object delegates

	/// <summary>
	/// Deactivation from elsewhere, such as a parent being hidden, counts as a dismissal unless
	/// ignore_turn_off is set. The flag starts true, so a popup that was never shown is not
	/// dismissed.
	/// </summary>
	private void OnDisable() {
        if (!m_dismissed && !ignore_turn_off) {
			dismiss();
		}
	}

	#endregion

	#region memberic delegates and events

	public event Action<PopupBase> m_popup_show_event;
	public event Action<PopupBase> m_popup_dismiss_event;

	#endregion

	#region fields

	[SerializeField]
	private PopupType m_popup_type = PopupType.None;
	private bool m_dismissed = true;	
	private bool m_ignore_turn_off;
	
	#endregion

	#region properties

	public bool ignore_turn_off {
		get { return m_ignore_turn_off; }
		set { m_ignore_turn_off = value; }
	}

	public PopupType popup_type {
		get { return m_popup_type; }
	}

    public bool IsDismissed {
        get { return m_dismissed; }
    }
	#endregion

}
