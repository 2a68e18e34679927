// Stand-in for the game's download servers (not the real ones), under http://cdn-access.example:
// the server clock (time.php), the key server that signs bundle URLs (songz.php), the group manifest
// and the group bundles of data/download. A key is the base64 of the RC4 bytes of
// "bundle url|advertiser id|server time" under the client's key, read with the project's own
// RenleRia.Crypto; a bundle is served only at its signed URL. The manifest lists group 48, whose
// bundle is not on the server, so its download fails.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using RenleRia;

internal static class DownloadRoutes
{
	private const string HOST = "/cdn-access.example";
	private const string BUNDLE_DIR = "http://cdn-access.example/moviez/";
	private const string TIME_FORMAT = "yyyy-MM-dd HH:mm:ss zzz";
	private const string URL_ENCRYPTION_KEY = "<URL_ENCRYPTION_KEY>";
	private const string SIGNING_SECRET = "stand-in signing secret";
	private static readonly TimeSpan KEY_LIFETIME = TimeSpan.FromMinutes(10);

	internal static void add()
	{
		ServerStandIn.add_route(HOST + "/time.php", (request, body) => new ServerStandIn.Reply(DateTimeOffset.Now.ToString(TIME_FORMAT, CultureInfo.InvariantCulture)));
		ServerStandIn.add_route(HOST + "/songz.php", (request, body) => new ServerStandIn.Reply(signed_url(request.QueryString["key"])));
		ServerStandIn.add_route(HOST + "/moviez/manifest.json", (request, body) => file("manifest.json", "application/json"));
		ServerStandIn.add_route(HOST + "/moviez/bundle_", (request, body) => bundle(request));
	}

	private static string data_folder { get { return Path.Combine(AppContext.BaseDirectory, "ServerData", "download"); } }

	/// <summary>
	/// The bundle URL of a valid key with "?sig=..." added, or a text starting with "error".
	/// </summary>
	private static string signed_url(string key)
	{
		if (string.IsNullOrEmpty(key))
		{
			return "error: no key";
		}
		byte[] data;
		try
		{
			// A '+' of the base64 that was not escaped in the URL arrives as a space.
			data = Convert.FromBase64String(key.Replace(' ', '+'));
		}
		catch (FormatException)
		{
			return "error: bad key";
		}
		Crypto.gc_rc4_byte_decrypt(data, URL_ENCRYPTION_KEY);
		string[] parts = Encoding.UTF8.GetString(data).Split('|');
		DateTimeOffset time;
		if (parts.Length != 3 || !DateTimeOffset.TryParseExact(parts[2], TIME_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
		{
			return "error: bad key";
		}
		if ((DateTimeOffset.Now - time).Duration() > KEY_LIFETIME)
		{
			return "error: key expired";
		}
		if (!in_manifest(parts[0]))
		{
			return "error: unknown bundle";
		}
		return parts[0] + "?sig=" + signature(new Uri(parts[0]).AbsolutePath);
	}

	private static bool in_manifest(string url)
	{
		Hashtable manifest = (Hashtable)JSONUtility.decode_json(File.ReadAllText(Path.Combine(data_folder, "manifest.json")));
		foreach (Hashtable group in (ArrayList)manifest["groups"])
		{
			if (url == BUNDLE_DIR + "bundle_Puzzles" + Convert.ToInt32(group["group_number"]).ToString("D2") + ".unity3d")
			{
				return true;
			}
		}
		foreach (Hashtable group in (ArrayList)manifest["special_groups"])
		{
			if (url == BUNDLE_DIR + "bundle_Premium" + Convert.ToInt32(group["group_number"]).ToString("D2") + ".unity3d")
			{
				return true;
			}
		}
		return false;
	}

	private static string signature(string path)
	{
		return Crypto.gc_md5(SIGNING_SECRET + path);
	}

	/// <summary>
	/// A bundle file (a view's JSON) at its signed URL: 403 without a right signature, 404 when the
	/// file is not here.
	/// </summary>
	private static ServerStandIn.Reply bundle(HttpListenerRequest request)
	{
		string path = request.Url.AbsolutePath.Substring(HOST.Length);
		if (request.QueryString["sig"] != signature(path))
		{
			return new ServerStandIn.Reply(403, "forbidden");
		}
		return file(path.Substring("/moviez/".Length), "application/octet-stream");
	}

	private static ServerStandIn.Reply file(string name, string content_type)
	{
		string path = Path.Combine(data_folder, name);
		if (name.Contains("..") || name.Contains("/") || !File.Exists(path))
		{
			return new ServerStandIn.Reply(404, "not found");
		}
		ServerStandIn.Reply reply = new ServerStandIn.Reply(string.Empty);
		reply.m_body = File.ReadAllBytes(path);
		reply.m_content_type = content_type;
		return reply;
	}
}
