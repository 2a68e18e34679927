// Stand-in for the maker's Java HTTP plugin com.dalratec.renleria.GCUnityHttpCall (not the plugin):
// the request is made with HttpClient (a ".example" host goes to the server stand-in) off the main
// thread; the answer (status, body text, headers as a JSON object with lower-case names) or the error
// ({"code","domain"}, time-out code "-1001") goes into the native renleria library's table of finished
// calls, then the object named in RenleRia.renleria_init gets http_call_finished or http_call_failed
// with the call id.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace com.dalratec.renleria
{
	[JavaClass("com.dalratec.renleria.GCUnityHttpCall")]
	internal static class GCUnityHttpCall
	{
		private const string TIME_OUT_CODE = "-1001";
		private const string CONNECTION_FAILED_CODE = "-1004";
		private const string ERROR_DOMAIN = "GCUnityHttpCall";

		private static readonly JsonSerializerOptions s_json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		[DllImport("renleria")]
		private static extern void _renleria_set_http_call_result(int call_id, int status, string data, string headers, string error);

		internal static void _renleria_start_http_call(string method, string url, string data, int timeout, int call_id, string headers_json, string thread_name)
		{
			UnityEngine.Debug.Log("Java com.dalratec.renleria.GCUnityHttpCall: call " + call_id + " " + method + " " + url);
			string callback_object = RenleRia.CallbackObject;
			PlayerLoop.track(Task.Run(async () =>
			{
				string answer;
				using (CancellationTokenSource cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource())
				{
					try
					{
						using (HttpRequestMessage request = make_request(method, url, data, headers_json))
						using (HttpResponseMessage response = await GameServer.s_client.SendAsync(request, cancel.Token))
						{
							string body = await response.Content.ReadAsStringAsync(cancel.Token);
							Dictionary<string, string> headers = new Dictionary<string, string>();
							foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers.Concat(response.Content.Headers))
							{
								headers[header.Key.ToLowerInvariant()] = string.Join(", ", header.Value);
							}
							_renleria_set_http_call_result(call_id, (int)response.StatusCode, body, JsonSerializer.Serialize(headers, s_json), null);
							answer = "http_call_finished";
						}
					}
					catch (Exception exception)
					{
						bool timed_out = exception is OperationCanceledException;
						UnityEngine.Debug.Log("Java com.dalratec.renleria.GCUnityHttpCall: call " + call_id + " failed: " + exception.Message);
						Dictionary<string, string> error = new Dictionary<string, string>
						{
							{ "code", timed_out ? TIME_OUT_CODE : CONNECTION_FAILED_CODE },
							{ "domain", ERROR_DOMAIN },
						};
						_renleria_set_http_call_result(call_id, 0, null, null, JsonSerializer.Serialize(error, s_json));
						answer = "http_call_failed";
					}
				}
				GCPluginUtilities.send_message(callback_object, answer, call_id.ToString(CultureInfo.InvariantCulture));
			}));
		}

		private static HttpRequestMessage make_request(string method, string url, string data, string headers_json)
		{
			HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), GameServer.route(url));
			if (!string.IsNullOrEmpty(data))
			{
				request.Content = new ByteArrayContent(Encoding.UTF8.GetBytes(data));
			}
			Dictionary<string, JsonElement> headers = string.IsNullOrEmpty(headers_json) ? null : JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(headers_json);
			if (headers == null)
			{
				return request;
			}
			foreach (KeyValuePair<string, JsonElement> header in headers)
			{
				string value = header.Value.ValueKind == JsonValueKind.String ? header.Value.GetString() : header.Value.GetRawText();
				if (header.Key == "content-length")
				{
					continue;
				}
				if (header.Key == "content-type")
				{
					if (request.Content != null)
					{
						request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(value);
					}
					continue;
				}
				request.Headers.TryAddWithoutValidation(header.Key, value);
			}
			return request;
		}
	}
}
