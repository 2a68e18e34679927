// Stand-in for the game's cross-promotion server (not the real one), under
// http://cdn.crosspromo.example/moviez: the promotion list cross_promo.json (data/crosspromo) and the
// banners it names, blank PNGs of the banner's size made by the UnityEngine stand-in.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

internal static class CrossPromoRoutes
{
	private const string DIR = "/cdn.crosspromo.example/moviez/";

	/// <summary>The banners by file name, with their width and height.</summary>
	private static readonly Dictionary<string, int[]> s_banners = new Dictionary<string, int[]>
	{
		{ "coindozer_banner.png", new[] { 64, 32 } },
	};

	internal static void add()
	{
		ServerStandIn.add_route(DIR, (request, body) => answer(request.Url.AbsolutePath.Substring(DIR.Length)));
	}

	private static ServerStandIn.Reply answer(string name)
	{
		int[] size;
		if (name == "cross_promo.json")
		{
			ServerStandIn.Reply json = new ServerStandIn.Reply(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "ServerData", "crosspromo", name)));
			json.m_content_type = "application/json";
			return json;
		}
		if (s_banners.TryGetValue(name, out size))
		{
			ServerStandIn.Reply png = new ServerStandIn.Reply(string.Empty);
			png.m_body = new Texture2D(size[0], size[1]).EncodeToPNG();
			png.m_content_type = "image/png";
			return png;
		}
		return new ServerStandIn.Reply(404, "not found");
	}
}
