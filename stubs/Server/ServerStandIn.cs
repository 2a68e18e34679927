// Stand-in for the game's servers (not the real ones): one HTTP listener on 127.0.0.1 with a free
// port, started in-process by the example and the tests. GAME_SERVER is set to its base URL, and the
// stand-ins send the ".example" hosts there as {GAME_SERVER}/{host}{path}. Routes are added by path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;

public static class ServerStandIn
{
	/// <summary>
	/// What a route answers: a status, a body and its headers.
	/// </summary>
	public class Reply
	{
		public int m_status = 200;
		public byte[] m_body = new byte[0];
		public string m_content_type = "text/plain; charset=utf-8";
		public Dictionary<string, string> m_headers = new Dictionary<string, string>();

		public Reply(string text) { m_body = Encoding.UTF8.GetBytes(text); }
		public Reply(int status, string text) : this(text) { m_status = status; }
	}

	private static readonly List<KeyValuePair<string, Func<HttpListenerRequest, string, Reply>>> s_routes = new List<KeyValuePair<string, Func<HttpListenerRequest, string, Reply>>>();
	private static HttpListener s_listener;
	private static string s_base_url;

	/// <summary>
	/// Starts the listener once and points GAME_SERVER at it; returns its base URL.
	/// </summary>
	public static string start()
	{
		if (s_listener == null)
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			s_base_url = "http://127.0.0.1:" + port;
			s_listener = new HttpListener();
			s_listener.Prefixes.Add(s_base_url + "/");
			s_listener.Start();
			// Every class named *Routes adds its routes with its static add().
			foreach (Type type in typeof(ServerStandIn).Assembly.GetTypes())
			{
				if (type.Name.EndsWith("Routes"))
				{
					type.GetMethod("add", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Invoke(null, null);
				}
			}
			Thread thread = new Thread(serve);
			thread.IsBackground = true;
			thread.Start();
		}
		Environment.SetEnvironmentVariable("GAME_SERVER", s_base_url);
		return s_base_url;
	}

	/// <summary>
	/// Answers every request whose path starts with this prefix (the longest prefix wins); the handler
	/// gets the request and its body as text.
	/// </summary>
	public static void add_route(string path_prefix, Func<HttpListenerRequest, string, Reply> handler)
	{
		lock (s_routes)
		{
			s_routes.Add(new KeyValuePair<string, Func<HttpListenerRequest, string, Reply>>(path_prefix, handler));
		}
	}

	private static void serve()
	{
		while (s_listener.IsListening)
		{
			HttpListenerContext context;
			try
			{
				context = s_listener.GetContext();
			}
			catch (Exception)
			{
				return;
			}
			ThreadPool.QueueUserWorkItem(_ => answer(context));
		}
	}

	private static void answer(HttpListenerContext context)
	{
		HttpListenerRequest request = context.Request;
		HttpListenerResponse response = context.Response;
		try
		{
			string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
			Func<HttpListenerRequest, string, Reply> handler = find(request.Url.AbsolutePath);
			Console.Error.WriteLine("server stand-in: " + request.HttpMethod + " " + request.Url.AbsolutePath + (handler == null ? " (no route)" : ""));
			Reply reply = handler == null ? new Reply(404, "not found") : handler(request, body);
			response.StatusCode = reply.m_status;
			response.ContentType = reply.m_content_type;
			foreach (KeyValuePair<string, string> header in reply.m_headers)
			{
				response.Headers[header.Key] = header.Value;
			}
			response.ContentLength64 = reply.m_body.Length;
			if (request.HttpMethod != "HEAD")
			{
				response.OutputStream.Write(reply.m_body, 0, reply.m_body.Length);
			}
		}
		catch (Exception exception)
		{
			Console.Error.WriteLine("server stand-in: " + exception);
			response.StatusCode = 500;
		}
		response.Close();
	}

	private static Func<HttpListenerRequest, string, Reply> find(string path)
	{
		lock (s_routes)
		{
			KeyValuePair<string, Func<HttpListenerRequest, string, Reply>> best = default(KeyValuePair<string, Func<HttpListenerRequest, string, Reply>>);
			foreach (KeyValuePair<string, Func<HttpListenerRequest, string, Reply>> route in s_routes)
			{
				if (path.StartsWith(route.Key) && (best.Key == null || route.Key.Length > best.Key.Length))
				{
					best = route;
				}
			}
			return best.Value;
		}
	}
}
