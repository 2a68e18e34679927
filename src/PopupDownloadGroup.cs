/*
 * Popup offering to download a puzzle group's asset bundle. show fills the labels for a group and
 * opens the popup. The yes button starts the download request and listens for completion, and the
 * no button dismisses. Requested groups stay in a list so a group is not offered again while its
 * request is pending. Each finished group removes one listener subscription.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public class PopupDownloadGroup : PopupBase {

	#region Constants

	private const string DEFAULT_MESSAGE = "There are new puzzles available for download.";
	private const string DOWNLOAD_SIZE_MESSAGE = "The download is {0} KB.";
	private const string CONFIRM_UNLOCKED = "Would you like to download?";
	private const string CONFIRM_LOCKED = "This group is locked. Would you like to download anyways?";
    private const string CONFIRM_TIMER = "This group is waiting to be unlocked. Would you like to download anyways?";

	#endregion

	#region Serialized fields

	[SerializeField]
	private UIActionButton m_yes_button;

	[SerializeField]
	private UIActionButton m_no_button;

	[SerializeField]
	private UILabel m_server_message_label;

	[SerializeField]
	private UILabel m_download_size_label;

	[SerializeField]
	private UILabel m_confirmation_label;

	#endregion

	#region fields

    /// <summary>
    /// Groups whose download was requested but not yet reported finished; each entry has one event
    /// subscription.
    /// </summary>
    private List<PuzzleGroup> m_groups_requested = new List<PuzzleGroup>();
	private PuzzleGroup m_puzzle_group;

	#endregion

	#region Set up and tear down

	override public void init() {
		m_yes_button.m_button_clicked_event += (UIActionButton x) => { start_group_download(); };
		m_no_button.m_button_clicked_event += (UIActionButton x) => { dismiss(); };
	}

    [Conditional("UNITY_EDITOR")]
	private void verify_serialize_fields() {
		if (m_yes_button == null) {
			UnityEngine.Debug.LogError("PopupDownloadGroup::m_download_button is null!", this);
		}
		if (m_no_button == null) {
			UnityEngine.Debug.LogError("PopupDownloadGroup::m_no_button is null!", this);
		}
		if (m_server_message_label == null) {
			UnityEngine.Debug.LogError("PopupDownloadGroup::m_server_message_label is null!", this);
		}
		if (m_download_size_label == null) {
			UnityEngine.Debug.LogError("PopupDownloadGroup::m_download_size_label is null!", this);
		}
		if (m_confirmation_label == null) {
			UnityEngine.Debug.LogError("PopupDownloadGroup::m_confirmation_label is null!", this);
		}
	}

	#endregion
	
	#region external methods

	/// <summary>
	/// Special groups are looked up among puzzle packs, others among regular groups. Nothing shows
	/// if the group is missing, already loading or already requested. Locked regular groups get a
	/// warning that depends on whether an unlock timer runs, and special packs get the plain
	/// question.
	/// </summary>
	public void show(int group_index, bool special_group, int size_in_kb, string server_message) {

        if (special_group) {
            m_puzzle_group = PuzzleGroupManager.Instance.get_puzzle_pack_group(group_index);
        }
        else {
		    m_puzzle_group = PuzzleGroupManager.Instance.get_puzzle_group(group_index);
        }
		if (m_puzzle_group == null || m_puzzle_group.CurrentlyLoadingAssetBundle || m_groups_requested.Contains(m_puzzle_group)) {
			return;
		}

		m_server_message_label.text = string.IsNullOrEmpty(server_message) ? DEFAULT_MESSAGE : server_message;
		m_download_size_label.text = string.Format(DOWNLOAD_SIZE_MESSAGE, size_in_kb);
		if (m_puzzle_group.IsPuzzleGroupLocked && !m_puzzle_group.IsSpecialPack) {
			if (m_puzzle_group.IsLockedTimerActive) {
                m_confirmation_label.text = CONFIRM_TIMER;
			}
			else {
				m_confirmation_label.text = CONFIRM_LOCKED;
			}
		}
		else {
			m_confirmation_label.text = CONFIRM_UNLOCKED;
		}

		show();
	}

	#endregion

	#region overrides

	/// <summary>
	/// Clears the group on every dismissal, so a closed popup holds no reference to it.
	/// </summary>
	protected override void on_dismiss_end() {
		m_puzzle_group = null;
	}
	
	#endregion
	
	#region private methods
	
	/// <summary>
	/// Without internet a dialog appears and the popup stays open. With internet and a non-negative
	/// identifier, the group is recorded and a key is requested for the identifier plus one. The
	/// listener is then subscribed and the popup closes; a negative identifier does nothing.
	/// </summary>
	private void start_group_download() {
        if (GameUIManager.Instance.is_internet_available()) {
            if (m_puzzle_group.PuzzleGroupIdentifier >= 0) {
				m_groups_requested.Add(m_puzzle_group);
				DownloadManager4Pics.Instance.generate_key_for_signed_url_request(m_puzzle_group.PuzzleGroupIdentifier + 1, m_puzzle_group.IsSpecialPack);
                PuzzleGroup.s_finished_loading_asset_bundle_event += download_attempt_finished_listener;
			    dismiss();
            }
        }
        else {
            GameUIManager.Instance.show_no_internet_dialog();
        }
	}

	private void download_attempt_finished_listener(PuzzleGroup puzzle_group, bool did_load_succeed) {
		// Each request subscribed once, so one subscription goes with each requested group that
		// finishes; events for other groups are ignored.
		if (!m_groups_requested.Remove(puzzle_group)) {
			return;
		}
		// Success and failure are only logged.
		PuzzleGroup.s_finished_loading_asset_bundle_event -= download_attempt_finished_listener;
		if (did_load_succeed) {
			UnityEngine.Debug.Log("download of " + (puzzle_group.IsSpecialPack ? "Premium" : "Group") + puzzle_group.GroupName + " succeeded!");
		}
		else {
			UnityEngine.Debug.LogError("download of " + (puzzle_group.IsSpecialPack ? "Premium" : "Group") + puzzle_group.GroupName + " failed!");
		}
	}
	#endregion
}
