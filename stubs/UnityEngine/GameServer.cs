// Stand-in only: where the stand-ins' HTTP goes. The hosts the code names end in ".example"; those
// requests go to the server stand-in, whose base URL is the setting GAME_SERVER, as
// {GAME_SERVER}/{host}{path}; any other host but this machine is refused, so no run reaches any other
// machine.
using System;
using System.Net.Http;

namespace UnityEngine
{
	internal static class GameServer
	{
		internal static readonly HttpClient s_client = new HttpClient();

		internal static string route(string url)
		{
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || uri.IsLoopback)
			{
				return url;
			}
			if (!uri.Host.EndsWith(".example"))
			{
				throw new InvalidOperationException("Cannot resolve destination host");
			}
			string server = Environment.GetEnvironmentVariable("GAME_SERVER");
			if (string.IsNullOrEmpty(server))
			{
				throw new InvalidOperationException("GAME_SERVER is not set; " + uri.Host + " is served by the server stand-in");
			}
			return server.TrimEnd('/') + "/" + uri.Host + uri.PathAndQuery;
		}
	}
}
