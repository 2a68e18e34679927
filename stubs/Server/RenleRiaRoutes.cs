// Stand-in for the maker's API server (not the real one), under http://api.example: the signed JSON
// envelope of POST /game (settings; leaderboard putScore and getScore, scores kept in memory) and
// POST /store (receipt check: invalid unless a test marked the receipt paid), and GET/HEAD of the
// files in data/files with Last-Modified. Requests are checked and answers signed with the project's
// own RenleRia.Crypto, as the client does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using RenleRia;

public static class RenleRiaRoutes
{
	private const string HOST = "/api.example";

	/// <summary>Scores by "id:type", then board, as (score, day).</summary>
	private static readonly Dictionary<string, Dictionary<int, List<KeyValuePair<long, DateTime>>>> s_scores = new Dictionary<string, Dictionary<int, List<KeyValuePair<long, DateTime>>>>();
	private static readonly Dictionary<string, int> s_receipt_uses = new Dictionary<string, int>();
	private static readonly HashSet<string> s_paid_receipts = new HashSet<string>();

	/// <summary>
	/// Stand-in only: the receipt check answers "verified" for this receipt.
	/// </summary>
	public static void mark_receipt_paid(string receipt) { s_paid_receipts.Add(receipt); }

	internal static void add()
	{
		ServerStandIn.add_route(HOST + "/game", (request, body) => api(request, body, game));
		ServerStandIn.add_route(HOST + "/store", (request, body) => api(request, body, store));
		ServerStandIn.add_route(HOST + "/files/", (request, body) => file(request.Url.AbsolutePath.Substring((HOST + "/files/").Length)));
	}

	private static string data_folder { get { return Path.Combine(AppContext.BaseDirectory, "ServerData"); } }

	/// <summary>
	/// Checks the request's key (the top-level body keys, the body's MD5, appid and nonce) and answers
	/// {"data":...,"key":...} signed over the data's keys and the MD5 of {"data":...}.
	/// </summary>
	private static ServerStandIn.Reply api(HttpListenerRequest request, string body, Func<Hashtable, Hashtable> handler)
	{
		Hashtable request_body = JSONUtility.decode_json(body) as Hashtable;
		string key = request.QueryString["key"];
		if (request_body == null || key == null)
		{
			return error(400, "missing body or key");
		}
		List<string> keys = new List<string>();
		foreach (object name in request_body.Keys)
		{
			keys.Add(name.ToString());
		}
		keys.Add(Crypto.gc_md5(body));
		keys.Add(request.QueryString["appid"]);
		keys.Add(request.QueryString["nonce"]);
		if (Crypto.gc_hash_crypt(key, keys.ToArray()) != key)
		{
			return error(403, "bad key");
		}

		Hashtable data = handler(request_body);
		string envelope = "{\"data\":" + JSONUtility.encode_json(data) + "}";
		List<string> data_keys = new List<string>();
		foreach (object name in data.Keys)
		{
			data_keys.Add(name.ToString());
		}
		data_keys.Add(Crypto.gc_md5(envelope));
		string signature = Crypto.gc_hash_crypt(Crypto.generate_crypt_salt(), data_keys.ToArray());
		ServerStandIn.Reply reply = new ServerStandIn.Reply(envelope.Substring(0, envelope.Length - 1) + ",\"key\":\"" + signature + "\"}");
		reply.m_content_type = "application/json";
		return reply;
	}

	private static ServerStandIn.Reply error(int status, string message)
	{
		return new ServerStandIn.Reply(status, "{\"err\":{\"code\":\"" + status + "\",\"message\":\"" + message + "\"}}");
	}

	private static Hashtable game(Hashtable body)
	{
		Hashtable data = new Hashtable();
		if (body.ContainsKey("config"))
		{
			Hashtable config = new Hashtable();
			config["settings"] = JSONUtility.decode_json(System.IO.File.ReadAllText(Path.Combine(data_folder, "renleria_settings.json")));
			data["config"] = config;
		}
		Hashtable score = body["score"] as Hashtable;
		if (score != null)
		{
			data["score"] = (string)score["action"] == "putScore" ? put_scores(score) : get_scores(score);
		}
		return data;
	}

	private static Hashtable put_scores(Hashtable request)
	{
		ArrayList results = new ArrayList();
		lock (s_scores)
		{
			foreach (Hashtable posted in (ArrayList)request["scores"])
			{
				int board = Convert.ToInt32(posted["type"]);
				boards_of(posted["fb_id"] + ":" + posted["user_type"], board).Add(new KeyValuePair<long, DateTime>(Convert.ToInt64(posted["score"]), DateTime.UtcNow.Date));
				Hashtable result = new Hashtable();
				result["fb_id"] = posted["fb_id"];
				result["user_type"] = posted["user_type"];
				result["score_id"] = posted["score_id"];
				result["type"] = board;
				result["success"] = "1";
				results.Add(result);
			}
		}
		Hashtable answer = new Hashtable();
		answer["scores"] = results;
		return answer;
	}

	private static List<KeyValuePair<long, DateTime>> boards_of(string user, int board)
	{
		if (!s_scores.ContainsKey(user))
		{
			s_scores[user] = new Dictionary<int, List<KeyValuePair<long, DateTime>>>();
		}
		if (!s_scores[user].ContainsKey(board))
		{
			s_scores[user][board] = new List<KeyValuePair<long, DateTime>>();
		}
		return s_scores[user][board];
	}

	/// <summary>
	/// Each asked user's boards (board 0 asks for all): the total as rolling and lifetime, and the
	/// daily totals as strings.
	/// </summary>
	private static Hashtable get_scores(Hashtable request)
	{
		int asked_board = Convert.ToInt32(request["type"]);
		ArrayList results = new ArrayList();
		lock (s_scores)
		{
			foreach (Hashtable asked in (ArrayList)request["scores"])
			{
				string user = asked["fb_id"] + ":" + asked["user_type"];
				ArrayList score_data = new ArrayList();
				if (s_scores.ContainsKey(user))
				{
					foreach (KeyValuePair<int, List<KeyValuePair<long, DateTime>>> board in s_scores[user])
					{
						if (asked_board != 0 && board.Key != asked_board)
						{
							continue;
						}
						long total = 0;
						SortedDictionary<DateTime, long> days = new SortedDictionary<DateTime, long>();
						foreach (KeyValuePair<long, DateTime> entry in board.Value)
						{
							total += entry.Key;
							days[entry.Value] = (days.ContainsKey(entry.Value) ? days[entry.Value] : 0) + entry.Key;
						}
						ArrayList daily = new ArrayList();
						foreach (long day_total in days.Values)
						{
							daily.Add(day_total.ToString());
						}
						Hashtable scores = new Hashtable();
						scores["score_type"] = board.Key.ToString();
						scores["rolling"] = total;
						scores["lifetime"] = total;
						scores["daily"] = daily;
						score_data.Add(scores);
					}
				}
				Hashtable result = new Hashtable();
				result["fb_id"] = asked["fb_id"];
				result["user_type"] = asked["user_type"];
				result["success"] = "1";
				result["score_data"] = score_data;
				results.Add(result);
			}
		}
		Hashtable answer = new Hashtable();
		answer["type"] = asked_board;
		answer["scores"] = results;
		return answer;
	}

	/// <summary>
	/// A receipt check: the client's code is echoed, and uses counts the checks of that receipt.
	/// </summary>
	private static Hashtable store(Hashtable body)
	{
		Hashtable verify = (Hashtable)body["verify"];
		string receipt = (string)verify["receipt"] ?? string.Empty;
		int uses;
		lock (s_receipt_uses)
		{
			s_receipt_uses.TryGetValue(receipt, out uses);
			s_receipt_uses[receipt] = ++uses;
		}
		Hashtable answer = new Hashtable();
		answer["code"] = verify["code"];
		answer["status"] = s_paid_receipts.Contains(receipt) ? "verified" : "invalid";
		answer["uses"] = uses.ToString();
		Hashtable data = new Hashtable();
		data["verify"] = answer;
		return data;
	}

	private static ServerStandIn.Reply file(string name)
	{
		string path = Path.Combine(data_folder, "files", name);
		if (name.Contains("..") || !System.IO.File.Exists(path))
		{
			return new ServerStandIn.Reply(404, "not found");
		}
		ServerStandIn.Reply reply = new ServerStandIn.Reply(string.Empty);
		reply.m_body = System.IO.File.ReadAllBytes(path);
		reply.m_headers["Last-Modified"] = System.IO.File.GetLastWriteTimeUtc(path).ToString("R");
		return reply;
	}
}
