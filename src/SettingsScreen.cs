/************************************************************************************/
/*
	Class which handles the 'Settings' screen.
*/
/************************************************************************************/

using UnityEngine;
using System;

public class SettingsScreen : MonoBehaviour
{
	[SerializeField] private GameObject m_default_layout = null;
	[SerializeField] private GameObject m_more_games_layout = null;
	[SerializeField] private UIToggle m_notification_toggle = null;
	[SerializeField] private UIToggle m_auto_dl_toggle = null;
	[SerializeField] private UILabel[] m_version_number_labels = null;

	public void init()
	{
		// Initialize the notification and auto_dl settings.
		m_notification_toggle.value = NotificationsManager.Instance.NotificationsEnabled;
		// Set values before the toggles' change handlers are wired, so startup does not overwrite
		// stored settings.
		m_auto_dl_toggle.value		= PuzzleGroupManager.IsGroupAutoDLEnabled;

		// Update the version number labels.
		string version = AppInfo.Instance.Version.ToString();
		string revision = AppInfo.Instance.Revision.ToString();
		for(int i = 0; i < m_version_number_labels.Length; ++i)
		{
			if(m_version_number_labels[i] != null)
			{
				// Shows "V" + version + "." + revision, for example version 2 and revision 15 give
				// "V2.15".
				m_version_number_labels[i].text = "V"+version+"."+revision;
			}
		}

		// Destroy the layout that does not apply to the platform.
		bool use_default_layout = !Platforms.IsAmazon;
		// Amazon keeps the default layout and destroys the more-games one; every other platform
		// does the reverse. After this, the destroyed layout field compares equal to null.
		DestroyImmediate(use_default_layout ? m_default_layout : m_more_games_layout);
	}

	/// <summary>
	/// Compiled out of non-editor builds, so these checks only log in the editor.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	private void verify_serialize_fields()
	{
		if(m_notification_toggle == null)
		{
			Debug.LogError("SettingsScreen::m_notification_toggle is null!", this);
		}
		if(m_auto_dl_toggle == null)
		{
			Debug.LogError("SettingsScreen::m_auto_dl_toggle is null!", this);
		}
		if(m_version_number_labels == null)
		{
			Debug.LogError("SettingsScreen::m_version_number_labels is null!", this);
		}
		if(m_default_layout == null)
		{
			Debug.LogError("ExitScreen::m_simple_layout is null!", this);
		}
		if(m_more_games_layout == null)
		{
			Debug.LogError("ExitScreen::m_more_games_layout is null!", this);
		}
	}

	private void show_more_games_interstitial()
	{
		// Show an interstitial the first time this is pressed.
		StartCoroutine(AdSystem4Pics.show_more_games_interstitial(AdSystem4Pics.InterstitialPlacement.MoreGamesSettingsScreen));
	}

	private void toggle_auto_dl_enabled(bool set_enabled_on)
	{
		PuzzleGroupManager.Instance.toggle_auto_dl(set_enabled_on);
	}

	private void toggle_notifications(bool set_notifications_on)
	{ 
		NotificationsManager.Instance.NotificationsEnabled = set_notifications_on;
	}

	private void dismiss()
	{
		// This component lives in the persists scene, thus since the game ui/ settings menu wont call dismiss, 
		// the close button has to.
		gameObject.SetActive(false);
	}
}
