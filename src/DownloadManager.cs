/*
 * Runs text, texture and asset bundle downloads as coroutines on one scene component and hands
 * each result to a caller's callback. Each public ask_ method builds a private request object,
 * keeps it in the matching list and starts that object's fetch coroutine, passing the object's own
 * on_response_received as the callback. When the fetch ends, on success or failure,
 * on_response_received forwards the result to the caller's handler and then asks the shared
 * instance to drop the request from its list. Failures reach the caller as null or empty values.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DownloadManager : MonoBehaviour
{
	/// <summary>
	/// Shared instance, set by the first Awake or lazily by Instance; the nested request classes
	/// reach the lists through it.
	/// </summary>
	protected static DownloadManager s_instance = null;
	
	/// <summary>
	/// Requests stay in these lists from their ask_ call until their on_response_received removes
	/// them, so the lists hold the requests still in progress.
	/// </summary>
	private List<TextRequest> m_text_requests = new List<TextRequest>();
	private List<AssetBundleRequest> m_asset_bundle_requests = new List<AssetBundleRequest>();
	private List<TextureRequest> m_texture_requests = new List<TextureRequest>();
	
	/// <summary>
	/// One texture download. The caller's handler receives the URL and texture on success, or an
	/// empty string and null on failure.
	/// </summary>
	private class TextureRequest
	{
		private System.Action<string, Texture2D> m_texture_response_handler;
		protected string m_remote_url = string.Empty;

		public TextureRequest(string remote_url, System.Action<string, Texture2D> texture_response_handler)
		{
			m_remote_url = remote_url;
			m_texture_response_handler = texture_response_handler;
		}
		/// <summary>
		/// Every ask_ call passes the request's own on_response_received here. It is called once on
		/// each path: empty URL, transfer error or success.
		/// </summary>
		public IEnumerator get_texture_response_from_server(System.Action<string, Texture2D> response_handler)
		{
			if (string.IsNullOrEmpty(m_remote_url))
			{
				Debug.LogWarning("remote URL is empty!");
				if (response_handler != null)
					response_handler(string.Empty, null);
				yield break;
			}
			using (WWW www = new WWW(m_remote_url))
			{
				// Yielding the WWW suspends the coroutine until the transfer ends; a non-empty
				// error marks a failed transfer.
				yield return www;
				if (!string.IsNullOrEmpty(www.error))
				{
					Debug.LogError(www.error + ": " + m_remote_url);
					if (response_handler != null)
						response_handler(string.Empty, null);
					yield break;
				}
				if (response_handler != null)
					response_handler(www.url, www.texture);
			}
		}
		/// <summary>
		/// Ends the request: forwards the result to the caller, then removes this object from the
		/// manager's texture list through the shared instance.
		/// </summary>
		public virtual void on_response_received(string url, Texture2D texture_response)
		{
			UnityHelper.debug_output_function_info_only_debug(texture_response);
			
			if (m_texture_response_handler != null)
				m_texture_response_handler(url, texture_response);
			
			DownloadManager.Instance.remove_texture_request_from_list(this);
		}
	}
	
	private class TextRequest
	{
		private System.Action<string> m_text_response_handler;
		protected string m_remote_url = string.Empty;
			
		public TextRequest(string remote_url, System.Action<string> text_response_handler)
		{
			m_remote_url = remote_url;
			m_text_response_handler = text_response_handler;
		}
		/// <summary>
		/// Passes null both for an empty URL and for a transfer error, so the handler cannot tell
		/// them apart; on success it passes the body text.
		/// </summary>
		public IEnumerator get_text_response_from_server(System.Action<string> response_handler)
		{
			if (string.IsNullOrEmpty(m_remote_url))
			{
				Debug.LogWarning("remote URL is empty!");
				if (response_handler != null)
					response_handler(null);
				yield break;
			}
			using (WWW www = new WWW(m_remote_url))
			{
				yield return www;
				if (!string.IsNullOrEmpty(www.error))
				{
					Debug.LogError(www.error + ": " + m_remote_url);
					if (response_handler != null)
						response_handler(null);
					yield break;
				}
				if (response_handler != null)
					response_handler(www.text);
			}
		}
		/// <summary>
		/// Virtual so that SignedURLRequest can replace the forwarding step.
		/// </summary>
		public virtual void on_response_received(string text_response)
		{
			UnityHelper.debug_output_function_info_only_debug(text_response);
			
			if (m_text_response_handler != null)
                m_text_response_handler(text_response);
			
			DownloadManager.Instance.remove_text_request_from_list(this);
		}
	}
	
	/// <summary>
	/// A text request whose result goes to a handler that also gets the puzzle group id given at
	/// creation. The base handler is null, so only the override's handler is ever called.
	/// </summary>
	private class SignedURLRequest : TextRequest
	{
		private System.Action<string, int> m_signed_url_response_handler;
		private int m_requesting_puzzle_group_id = -1;

		public SignedURLRequest(string remote_url, int requesting_puzzle_group_id, System.Action<string, int> signed_url_response_handler) : 
			base(remote_url, null)
		{
			m_requesting_puzzle_group_id = requesting_puzzle_group_id;
			m_signed_url_response_handler = signed_url_response_handler;
		}
		/// <summary>
		/// Replaces the base forwarding but still removes itself from the text list, because
		/// ask_server_for_signed_url stores it there.
		/// </summary>
		public override void on_response_received(string text_response)
		{
			UnityHelper.debug_output_function_info_only_debug(text_response);
			
			if (m_signed_url_response_handler != null)
                m_signed_url_response_handler(text_response, m_requesting_puzzle_group_id);
			
			DownloadManager.Instance.remove_text_request_from_list(this);
		}
	}

	private class AssetBundleRequest
	{
		protected string m_remote_url = string.Empty;
		private int m_bundle_version_number;
		private System.Action<float> m_download_progress_update_handler;
		private System.Action<GameObject> m_asset_bundle_load_attempt_finished_handler;
			
		public AssetBundleRequest(string remote_url, 
		                          int bundle_version, 
		                          System.Action<float> download_progress_update_handler, 
		                          System.Action<GameObject> asset_bundle_load_attempt_finished_handler)
		{
			m_remote_url = remote_url;
			m_bundle_version_number = bundle_version;
			m_download_progress_update_handler = download_progress_update_handler;
			m_asset_bundle_load_attempt_finished_handler = asset_bundle_load_attempt_finished_handler;
		}
		public IEnumerator get_bundle_from_server(System.Action<AssetBundle> response_handler)
		{
			if (string.IsNullOrEmpty(m_remote_url))
			{
				Debug.LogWarning("remote URL is empty!");
				if (response_handler != null)
					response_handler(null);
				yield break;
			}
			while (!Caching.ready) { yield return null; }
			using (WWW www = WWW.LoadFromCacheOrDownload(m_remote_url, m_bundle_version_number))
			{
				while (!www.isDone)
				{
					if (m_download_progress_update_handler != null)
						m_download_progress_update_handler(www.progress);
					yield return new WaitForEndOfFrame();
				}
				if (www.error != null)
				{
					Debug.LogError(www.error + ": " + m_remote_url);
					if (response_handler != null)
						response_handler(null);
					yield break;
				}
				if (m_download_progress_update_handler != null)
					m_download_progress_update_handler(1.0f);

				if (response_handler != null)
					response_handler(www.assetBundle);
			}
		}
		/// <summary>
		/// Same load as get_bundle_from_server, but only when that URL and version are already
		/// cached. Otherwise it reports null without calling LoadFromCacheOrDownload. Example:
		/// asking for version 3 when only version 2 is cached yields null.
		/// </summary>
		public IEnumerator get_bundle_from_cache(System.Action<AssetBundle> response_handler)
		{
			if (string.IsNullOrEmpty(m_remote_url))
			{
				Debug.LogWarning("remote URL is empty!");
				if (response_handler != null)
					response_handler(null);
				yield break;
			}
			while (!Caching.ready)
				yield return null;
			
			if (!Caching.IsVersionCached(m_remote_url, m_bundle_version_number))
			{
				Debug.LogWarning(m_remote_url + " isn't cached!");
				if (response_handler != null)
					response_handler(null);
				yield break;
			}
			using (WWW www = WWW.LoadFromCacheOrDownload(m_remote_url, m_bundle_version_number))
			{
				yield return www;
				if (www.error != null)
				{
					Debug.LogError(www.error + ": " + m_remote_url);
					if (response_handler != null)
						response_handler(null);
					yield break;
				}
				if (response_handler != null)
					response_handler(www.assetBundle);
			}
		}	
		/// <summary>
		/// Instantiates the bundle's main asset as a GameObject and hands the clone to the caller.
		/// A null bundle, or a main asset that is not a GameObject, gives the caller null. The
		/// request is removed from the list on every path.
		/// </summary>
		public virtual void on_response_received(AssetBundle bundle)
		{		
			if (bundle != null)
			{
				GameObject bundle_asset = Instantiate(bundle.mainAsset) as GameObject;
                if (bundle_asset != null)
                {
                    if (m_asset_bundle_load_attempt_finished_handler != null)
                        m_asset_bundle_load_attempt_finished_handler(bundle_asset);
                }
                else
                {
                    Debug.LogError("failed to instantiate from asset bundle!");
                    if (m_asset_bundle_load_attempt_finished_handler != null)
                        m_asset_bundle_load_attempt_finished_handler(null);
                }
				// Unload(false) frees the bundle but leaves objects already loaded from it,
				// including the clone, alive.
				bundle.Unload(false);
			}
			else
            {
                Debug.LogError("asset bundle response from server is null!");
                if (m_asset_bundle_load_attempt_finished_handler != null)
                    m_asset_bundle_load_attempt_finished_handler(null);
            }
			DownloadManager.Instance.remove_asset_bundle_request_from_list(this);
		}
	}

	/// <summary>
	/// Only the first component to wake becomes the instance and runs init, unless Instance has
	/// already set it. Later components do not replace it and do not run init.
	/// </summary>
	private void Awake()
	{
		if (s_instance == null)
		{
			s_instance = this;
			init();
		}
	}

    /// <summary>
    /// When called before any Awake, looks up a GameObject named DownloadManager. s_instance is set
    /// before init runs, so anything init does through Instance gets that same object.
    /// </summary>
    protected static DownloadManager Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = GameObject.Find("DownloadManager").GetComponent<DownloadManager>();
				s_instance.init();
			}
			return s_instance;
		}
	}
	
	/// <summary>
	/// Runs once for whichever component becomes s_instance; subclasses put their startup work
	/// here.
	/// </summary>
	protected virtual void init()
	{
		// do any custom setup here
	}

	/// <summary>
	/// All ask_ methods follow one pattern: create the request, add it to its list, then start its
	/// coroutine on this component, so the coroutine runs only while this object stays active.
	/// </summary>
	public void ask_server_for_text(string remote_url, System.Action<string> text_response_handler)
	{
		TextRequest request = new TextRequest(remote_url, text_response_handler);
		m_text_requests.Add(request);
		StartCoroutine(request.get_text_response_from_server(request.on_response_received));
	}
	/// <summary>
	/// Stored in the text list because SignedURLRequest is a TextRequest, and its override removes
	/// it from there.
	/// </summary>
	public void ask_server_for_signed_url(string remote_url, 
	                                      int requesting_puzzle_group_id, 
	                                      System.Action<string, int> signed_url_response_handler)
	{
		SignedURLRequest request = new SignedURLRequest(remote_url, requesting_puzzle_group_id, signed_url_response_handler);
		m_text_requests.Add(request);
		StartCoroutine(request.get_text_response_from_server(request.on_response_received));
	}
	public void ask_server_for_asset_bundle(string remote_url, 
	                                        int bundle_version, 
	                                        System.Action<float> download_progress_update_handler, 
	                                        System.Action<GameObject> asset_bundle_load_attempt_finished_handler)
	{
		AssetBundleRequest request = new AssetBundleRequest(remote_url, 
		                                                    bundle_version, 
		                                                    download_progress_update_handler, 
		                                                    asset_bundle_load_attempt_finished_handler);
		m_asset_bundle_requests.Add(request);
		StartCoroutine(request.get_bundle_from_server(request.on_response_received));
	}
	
	public void ask_cache_for_asset_bundle(string url_needed_for_cache_check, 
	                                       int bundle_version, 
	                                       System.Action<GameObject> asset_bundle_load_attempt_finished_handler)
	{
		// The URL serves only as the cache key here. The progress handler is null, so no progress
		// is reported.
		AssetBundleRequest request = new AssetBundleRequest(url_needed_for_cache_check, 
		                                                    bundle_version, 
		                                                    null, 
		                                                    asset_bundle_load_attempt_finished_handler);
		m_asset_bundle_requests.Add(request);
		StartCoroutine(request.get_bundle_from_cache(request.on_response_received));
	}

	public void ask_server_for_texture(string remote_url, System.Action<string, Texture2D> texture_response_handler)
	{
		TextureRequest request = new TextureRequest(remote_url, texture_response_handler);
		m_texture_requests.Add(request);
		StartCoroutine(request.get_texture_response_from_server(request.on_response_received));
	}
	
	/// <summary>
	/// Remove returns false when the request is not in the list; that case is only logged.
	/// </summary>
	private void remove_text_request_from_list(TextRequest request)
	{
		if (!m_text_requests.Remove(request))
			Debug.LogWarning("failed to remove " + request.ToString() + " from m_text_requests!");
	}
	
	private void remove_texture_request_from_list(TextureRequest request)
	{
		if (!m_texture_requests.Remove(request))
			Debug.LogWarning("failed to remove " + request.ToString() + " from m_text_requests!");
	}
	
	private void remove_asset_bundle_request_from_list(AssetBundleRequest request)
	{
		if (!m_asset_bundle_requests.Remove(request))
			Debug.LogWarning("failed to remove " + request.ToString() + " from m_asset_bundle_requests!");
	}
}
