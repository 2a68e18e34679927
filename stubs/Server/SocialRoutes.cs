// Stand-in for the game's social server (not the real one): POST http://social.example/achievements,
// the Facebook achievement post (form fields key, app, user, url; key = gc_hash_crypt("F1", app, user,
// url) with the project's own RenleRia.Crypto, app = the game's FacebookID), kept in memory; and GET of
// the pictures the Facebook posts name (http://moviez-images.example/<group>/<puzzle>.png,
// http://4p1f-images.example/<records>.png): a tiny blank PNG made by the UnityEngine stand-in.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Web;
using RenleRia;
using UnityEngine;

public static class SocialRoutes
{
	public class Achievement
	{
		public string m_app;
		public string m_user;
		public string m_url;
		public string m_key;
	}


	/// <summary>Every achievement post accepted (its key and app checked), in order.</summary>
	public static readonly List<Achievement> s_achievements = new List<Achievement>();

	internal static void add()
	{
		ServerStandIn.add_route("/social.example/achievements", achievement);
		ServerStandIn.add_route("/moviez-images.example/", image);
		ServerStandIn.add_route("/4p1f-images.example/", image);
	}

	private static string facebook_id()
	{
		string ids = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "AppIDs.json"));
		return (string)((System.Collections.Hashtable)JSONUtility.decode_json(ids))["FacebookID"];
	}

	private static ServerStandIn.Reply achievement(HttpListenerRequest request, string body)
	{
		if (request.HttpMethod != "POST")
		{
			return new ServerStandIn.Reply(405, "POST only");
		}
		NameValueCollection form = HttpUtility.ParseQueryString(body);
		Achievement post = new Achievement { m_app = form["app"] ?? string.Empty, m_user = form["user"] ?? string.Empty, m_url = form["url"] ?? string.Empty, m_key = form["key"] ?? string.Empty };
		if (post.m_app != facebook_id())
		{
			return new ServerStandIn.Reply(403, "unknown app");
		}
		if (Crypto.gc_hash_crypt("F1", post.m_app, post.m_user, post.m_url) != post.m_key)
		{
			return new ServerStandIn.Reply(403, "bad key");
		}
		lock (s_achievements)
		{
			s_achievements.Add(post);
		}
		return new ServerStandIn.Reply("ok");
	}

	private static ServerStandIn.Reply image(HttpListenerRequest request, string body)
	{
		if (!request.Url.AbsolutePath.EndsWith(".png"))
		{
			return new ServerStandIn.Reply(404, "not found");
		}
		ServerStandIn.Reply reply = new ServerStandIn.Reply(string.Empty);
		reply.m_body = new Texture2D(1, 1).EncodeToPNG();
		reply.m_content_type = "image/png";
		return reply;
	}
}
