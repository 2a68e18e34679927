// Stand-in for Unity's WWW, WWWForm, AssetBundle and Caching (not the engine): real HTTP with
// HttpClient through GameServer.route; the answer is there from the next frame on. An asset bundle is
// a downloaded view (the JSON format of the Resources views); Caching keeps downloaded bundles in
// persistentDataPath/Caching.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>
	/// A GET (or a POST of a form) starts at once, off the main thread; the next frame waits for it and
	/// then isDone is true. An HTTP error status gives an error like "404 Not Found" (the body is still
	/// kept); a host that is neither the server stand-in's nor this machine's is never asked.
	/// </summary>
	public class WWW : IDisposable, IYieldWait
	{
		private readonly string m_url;
		private byte[] m_bytes = new byte[0];
		private string m_error;
		private bool m_is_done;
		private bool m_bundle_loaded;
		private AssetBundle m_asset_bundle;

		public WWW(string url) : this(url, null, null) { }

		public WWW(string url, WWWForm form) : this(url, form, null) { }

		private WWW(string url, WWWForm form, string cache_file)
		{
			m_url = url;
			PlayerLoop.track(fetch(form, cache_file));
		}

		/// <summary>
		/// Reads the bundle from the cache when this version of it is there, else downloads it and keeps
		/// it in the cache under this url and version.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			return new WWW(url, null, Caching.file_for(url, version));
		}

		private async Task fetch(WWWForm form, string cache_file)
		{
			byte[] bytes = null;
			string error = null;
			try
			{
				if (cache_file != null && File.Exists(cache_file))
				{
					bytes = await File.ReadAllBytesAsync(cache_file);
				}
				else
				{
					string routed = GameServer.route(m_url);
					Task<HttpResponseMessage> request = form == null
						? GameServer.s_client.GetAsync(routed)
						: GameServer.s_client.PostAsync(routed, new FormUrlEncodedContent(form.m_fields));
					using (HttpResponseMessage response = await request)
					{
						bytes = await response.Content.ReadAsByteArrayAsync();
						if (!response.IsSuccessStatusCode)
						{
							error = (int)response.StatusCode + " " + response.ReasonPhrase;
						}
						else if (cache_file != null)
						{
							Directory.CreateDirectory(Path.GetDirectoryName(cache_file));
							await File.WriteAllBytesAsync(cache_file, bytes);
						}
					}
				}
			}
			catch (HttpRequestException)
			{
				error = "Cannot connect to destination host";
			}
			catch (Exception exception)
			{
				error = exception.Message;
			}
			PlayerLoop.post(() =>
			{
				m_bytes = bytes ?? new byte[0];
				m_error = error;
				m_is_done = true;
			});
		}

		bool IYieldWait.keep_waiting { get { return !m_is_done; } }

		public string url { get { return m_url; } }

		public bool isDone { get { return m_is_done; } }

		/// <summary>Null on success.</summary>
		public string error { get { return m_error; } }

		public float progress { get { return m_is_done ? 1.0f : 0.0f; } }

		public string text { get { return Encoding.UTF8.GetString(m_bytes); } }

		/// <summary>A new texture of the downloaded PNG's size; not a PNG gives Unity's 8x8 error image.</summary>
		public Texture2D texture
		{
			get
			{
				Texture2D texture = new Texture2D(2, 2);
				texture.LoadImage(m_bytes);
				return texture;
			}
		}

		public void LoadImageIntoTexture(Texture2D texture) { texture.LoadImage(m_bytes); }

		/// <summary>The downloaded view as a bundle, loaded once; null on an error or when the body is no view.</summary>
		public AssetBundle assetBundle
		{
			get
			{
				if (!m_bundle_loaded && m_is_done && m_error == null)
				{
					m_bundle_loaded = true;
					string file = m_url.Split('?')[0];
					file = file.Substring(file.LastIndexOf('/') + 1);
					try
					{
						m_asset_bundle = new AssetBundle(ViewLoader.load_view(text, file));
					}
					catch (JsonException exception)
					{
						Debug.LogError("The asset bundle '" + m_url + "' can't be loaded: " + exception.Message);
					}
				}
				return m_asset_bundle;
			}
		}

		public void Dispose() { }
	}

	/// <summary>Fields sent as application/x-www-form-urlencoded.</summary>
	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();

		public void AddField(string field_name, string value) { m_fields.Add(new KeyValuePair<string, string>(field_name, value)); }
	}

	/// <summary>A downloaded view: mainAsset is its root, an asset that Instantiate copies.</summary>
	public class AssetBundle : Object
	{
		private GameObject m_main_asset;

		internal AssetBundle(GameObject main_asset)
		{
			m_main_asset = main_asset;
			name = main_asset.name;
		}

		public Object mainAsset { get { return m_main_asset; } }

		/// <summary>The bundle is gone; with true the asset loaded from it goes too.</summary>
		public void Unload(bool unload_all_loaded_objects)
		{
			if (unload_all_loaded_objects)
			{
				DestroyImmediate(m_main_asset);
			}
			m_main_asset = null;
			m_destroyed = true;
		}
	}

	/// <summary>
	/// Bundles kept in persistentDataPath/Caching, one file per url and version. The url counts without
	/// its query, so a signed download url (the same path with a new signature) is the same bundle.
	/// </summary>
	public static class Caching
	{
		private static string folder { get { return Path.Combine(Application.persistentDataPath, "Caching"); } }

		public static bool ready { get { return true; } }

		public static bool IsVersionCached(string url, int version) { return File.Exists(file_for(url, version)); }

		/// <summary>Deletes every cached bundle; true when that worked.</summary>
		public static bool CleanCache()
		{
			if (Directory.Exists(folder))
			{
				Directory.Delete(folder, true);
			}
			return true;
		}

		internal static string file_for(string url, int version)
		{
			string key = url.Split('?')[0];
			return Path.Combine(folder, Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(key))).ToLowerInvariant() + "_" + version);
		}
	}
}
