/*
 * Adds the game's own server traffic to the download manager: it learns the offset of the server
 * clock, fetches and saves the bundle manifest JSON, and requests signed bundle URLs for puzzle
 * groups. init sends the time and manifest queries at startup and again on each application
 * resume. A coroutine retries the time query every ten seconds until an offset is known. A
 * manifest reply can create new puzzle groups, replace the stored manifest and raise a static
 * event. Signed URL requests need the offset, because each key contains the estimated server time.
 * The reply becomes a puzzle group's download URL and starts its bundle load.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using RenleRia.Utility;

public class DownloadManager4Pics : DownloadManager
{
	private const string SERVER_TIME_URL       = "http://cdn-access.example/time.php";
	private const string SERVER_KEYS_URL       = "http://cdn-access.example/songz.php?key=";
	private const string SERVER_TIME_FORMAT    = "yyyy-MM-dd HH:mm:ss zzz";
	private const string URL_ENCRYPTION_KEY    = "<URL_ENCRYPTION_KEY>";

	/// <summary>
	/// Server time minus local time. It stays null until a time reply parses, and while null,
	/// signed URL requests are refused.
	/// </summary>
	private TimeSpan? m_delta_time_between_local_and_server = null;
	/// <summary>
	/// do_server_queries fetches the manifest at most once per this one-hour interval.
	/// </summary>
	private readonly TimeSpan TIME_BETWEEN_MANIFEST_JSON_CHECKS = new TimeSpan(1, 0, 0);
	/// <summary>
	/// MinValue makes the first check always fetch. The value is updated only after a reply parses.
	/// </summary>
	private System.DateTime m_last_time_we_queried_manifest_json = System.DateTime.MinValue;
	
	/// <summary>
	/// Raised only when a manifest reply adds puzzle groups, after the groups are created and the
	/// manifest is saved.
	/// </summary>
	public static event System.Action s_new_puzzle_groups_available_from_server_event = null;

    public BundleDownloadInfo BundleDownloadInfo { get; set; }
    /// <summary>
    /// Hides the base accessor and casts its result, giving null if the shared instance is a plain
    /// DownloadManager.
    /// </summary>
    public static DownloadManager4Pics Instance
    {
        get { return DownloadManager.Instance as DownloadManager4Pics; }
    }
    protected override void init()
    {
        do_server_queries();
        SessionManager.OnApplicationResumeEvent += do_server_queries;
        StartCoroutine(get_server_time_coroutine());
    }
    /// <summary>
    /// Each round waits ten seconds, then asks only if the network is reachable. The loop ends once
    /// some reply has set the offset. Replies arrive later through the text coroutine, so several
    /// asks can be in progress at once.
    /// </summary>
    private IEnumerator get_server_time_coroutine()
    {
		while (!m_delta_time_between_local_and_server.HasValue)
        {
			yield return new WaitForSeconds(10.0f);
            if (Application.internetReachability != NetworkReachability.NotReachable)
				ask_server_for_time();
		}
	}   
    /// <summary>
    /// The parameter is ignored. Example: after a successful manifest fetch at 10:00, a resume at
    /// 10:30 asks only for the time, while one at 11:01 asks for both.
    /// </summary>
    private void do_server_queries(bool unused = false)
    {
        ask_server_for_time();
		if (DateTime.Now > (m_last_time_we_queried_manifest_json + TIME_BETWEEN_MANIFEST_JSON_CHECKS))
			ask_server_for_bundle_download_info();
    }
    public void ask_server_for_time()
    {
        ask_server_for_text(SERVER_TIME_URL, on_time_received_from_server);
    }
    /// <summary>
    /// Empty or unparseable replies leave the offset unchanged. Example: server 12:00:05 against
    /// local 12:00:00 stores +5 seconds, which is later added to local time to estimate server
    /// time.
    /// </summary>
    private void on_time_received_from_server(string time_response)
    {
        if(string.IsNullOrEmpty(time_response))
        {
            return;
        }
		DateTimeOffset time_from_response;
		if (DateTimeOffset.TryParse(time_response, out time_from_response))
		{
			m_delta_time_between_local_and_server = time_from_response - DateTimeOffset.Now;
		}
    }
    public void ask_server_for_bundle_download_info()
    {
        ask_server_for_text(BundleDownloadInfo.ManifestJSONURL, on_bundle_download_info_received_from_server);
    }
    private void on_bundle_download_info_received_from_server(string json_response)
    {
        if (String.IsNullOrEmpty(json_response))
        {
            Debug.LogWarning("received empty response for bundle download info!");
            return;
        }
        BundleDownloadInfo server_response = BundleDownloadInfo.parse_download_info_json(json_response);
        BundleDownloadInfo existing_bundle_info = BundleDownloadInfo;
        if (server_response != null)
        {
			m_last_time_we_queried_manifest_json = DateTime.Now;
            // Counts the groups the server has beyond those already known. Example: a latest group
            // of 12 with 10 known gives 2 new groups; zero or negative means none.
            int num_new_bundles = server_response.BaseInfoProperty.latest_downloadable_group - PuzzleGroupManager.Instance.PuzzleGroupsTotal;
            int num_new_special_bundles = server_response.BaseInfoProperty.latest_special_group - PuzzleGroupManager.Instance.SpecialPuzzleGroupsTotal;
            // New groups come first: they are created, the reply becomes the current manifest and
            // is written to disk, and then the event fires.
            if (num_new_bundles > 0 || num_new_special_bundles > 0)
            {
                Debug.LogWarning("JSON has new groups: " + num_new_bundles + ", special: " + num_new_special_bundles);
                PuzzleGroupManager.Instance.create_groups_from_bundle_download_info(server_response, num_new_bundles, num_new_special_bundles);
                BundleDownloadInfo = server_response;
                File.WriteAllText(ManifestJSONStoragePath, json_response);
                if (s_new_puzzle_groups_available_from_server_event != null)
					s_new_puzzle_groups_available_from_server_event();
            }
            else if (existing_bundle_info != null)
            {
                // Without new groups, the reply replaces the current manifest only when its
                // json_file_version is higher, and no event fires. With no existing manifest and
                // no new groups, the reply is dropped.
                if (server_response.BaseInfoProperty.json_file_version > existing_bundle_info.BaseInfoProperty.json_file_version)
                {
                    Debug.LogWarning("server JSON file version (" + server_response.BaseInfoProperty.json_file_version + 
                        ") > local JSON file version (" + existing_bundle_info.BaseInfoProperty.json_file_version + "), so replacing local version");
                    BundleDownloadInfo = server_response;
                    File.WriteAllText(ManifestJSONStoragePath, json_response);
                }
            }
        }
    }

	/// <summary>
	/// Returns true only when a manifest is loaded, it lists the group (special or regular) and the
	/// time offset is known. In that case it sends the key request, and the signed URL arrives
	/// later in on_signed_url_received_from_server.
	/// </summary>
	public bool generate_key_for_signed_url_request(int group_number, bool special)
	{
		if (BundleDownloadInfo != null)
		{
            if ((special && BundleDownloadInfo.get_special_group_info(group_number) != null) ||
                (!special && BundleDownloadInfo.get_group_info(group_number) != null))
			{
                string remote_url = special ? BundleDownloadInfo.get_special_unsigned_url(group_number) : BundleDownloadInfo.get_unsigned_url(group_number);
				DateTimeOffset current_system_time = DateTimeOffset.Now;
    
                if (m_delta_time_between_local_and_server.HasValue)
                {
				    TimeSpan server_local_delta_time = m_delta_time_between_local_and_server.Value;
                
    				UnityHelper.debug_output_function_info_only_debug(
				    	"current_system_time: " + current_system_time.ToString(SERVER_TIME_FORMAT), 
				    	"server_local_delta_time: " + server_local_delta_time);
				
				    // Local time plus the stored offset, so the key follows the server's clock
				    // even when the device clock is off.
				    DateTimeOffset estimated_current_server_time = current_system_time + server_local_delta_time;

				    string advertiser_id = string.IsNullOrEmpty(SystemInfoUtils.get_advertiser_id()) ? "0123456789" : SystemInfoUtils.get_advertiser_id();
                    // The plaintext joins the unsigned URL, the advertiser id and the estimated
                    // server time with '|'. The time is written in SERVER_TIME_FORMAT, which
                    // includes the UTC offset.
                    string server_time_string = remote_url + "|" + advertiser_id + "|" + estimated_current_server_time.ToString(SERVER_TIME_FORMAT);

				    UnityHelper.debug_output_function_info_only_debug(server_time_string); 
				
				    byte[] signature_as_bytes = System.Text.Encoding.UTF8.GetBytes(server_time_string);

				    // The bytes are transformed with URL_ENCRYPTION_KEY, and the same array is
				    // then Base64-encoded and appended to the key URL.
				    RenleRia.Crypto.gc_rc4_byte_encrypt(signature_as_bytes, URL_ENCRYPTION_KEY);

				    string final_url = Convert.ToBase64String(signature_as_bytes);

				    UnityHelper.debug_output_function_info_only_debug(final_url);
				    ask_server_for_signed_url(SERVER_KEYS_URL + final_url, group_number, on_signed_url_received_from_server);
				    return true;
                }
                Debug.LogWarning("invalid local-server delta time!");
			}
		}
		return false;
	}
	
	/// <summary>
	/// Empty replies are ignored, and any reply containing "error" is only logged. Group numbers
	/// start at 1 while the manager's lookups take an index, so group 3 becomes index 2. A reply
	/// naming bundle_Premium is looked up among pack groups; any other reply is looked up among
	/// regular groups.
	/// </summary>
	private void on_signed_url_received_from_server(string signed_url_response, int group_number_that_initiated_request)
	{
		if (String.IsNullOrEmpty(signed_url_response))
			return;
		if (signed_url_response.Contains("error"))
		{
			Debug.LogWarning("signed url error: " + signed_url_response);
			return;
		}
		UnityHelper.debug_output_function_info_only_debug("signed_url_response: " + signed_url_response);
		
		int group_index = group_number_that_initiated_request - 1;
		PuzzleGroup puzzle_group;
		if (signed_url_response.Contains("bundle_Premium"))
		{
			puzzle_group = PuzzleGroupManager.Instance.get_puzzle_pack_group(group_index);
		}
		else
		{
			puzzle_group = PuzzleGroupManager.Instance.get_puzzle_group(group_index);
		}
		if (puzzle_group != null)
		{
			// The signed URL becomes the group's download URL before its bundle load starts.
			puzzle_group.DownloadURL = signed_url_response;
			puzzle_group.load_asset_bundle(false);
		}
	}
    
	/// <summary>
	/// The file that on_bundle_download_info_received_from_server writes the raw manifest JSON to.
	/// </summary>
	public static string ManifestJSONStoragePath { get { return SaveStateExporter.get_save_file_directory() + "/manifest.json"; } }

    public void ask_for_cross_promo_json(string URL, System.Action<string> on_text_received_from_server)
    {
        ask_server_for_text(URL, on_text_received_from_server);
    }
}
