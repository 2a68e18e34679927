using System;
using System.Text;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;

namespace RenleRia.Net
{
	/// <summary>
	/// Http call.
	/// A class to manage requests between the client and server.
	/// 
	/// Use this call much the way you would use a WebCall in Flash
	/// </summary>
	public class GCHttpCall
	{
		private const string JAVA_UNITY_HTTPCALL_CLASS = "com.dalratec.renleria.GCUnityHttpCall"; ///< Main unity bindings class
		private const int TIMEOUT_DEFAULT_IPHONE_ANDROID = 10; ///< Default timeout on android or ios.
		private const int TIMEOUT_DEFAULT_EDITOR	= 10000; //< Default timeout on the unity editor.  Currently 10,000 seconds
		private const String HOST_HEADER = "host"; ///< The Header name for host
		private const String HTTPS_URL = "https"; ///< A check for HTTPS calls
		private const String CONTENT_LENGTH_HEADER = "content-length"; //< Http Content-Length header
		private const string TIME_OUT_CONNECTION = "-1001"; //< Constant reserved for iOS time out call
		private const string UNKNOWN_SERVER_ERROR = "300"; //Constant reserved for iOS unknown server error
		private const string PLUGIN_DOMAIN = " C# Plugin Domain"; //< C# plugin domain     
		private const string CODE_KEY = "code"; //< Key for encoded code value.  Use decode json to get the Hashtable then key use [CODE_KEY]
		private const string DOMAIN_KEY = "domain"; ///< Key for encoded domain value.  Use decode json to get the Hashtable then key use [DOMAIN_KEY]

		// Android Plugin Functions:
		private const string JAVA_FUNC_START_HTTP_CALL 		= "_renleria_start_http_call"; 		//java function name for calling an http call

		private static AndroidJavaClass s_plugin_class; //< Internal plugin class [ used for calling methods ]

		private int m_timeout = TIMEOUT_DEFAULT_IPHONE_ANDROID; // The timeout (in seconds) of the method call
		private Uri m_uri; // The target of the http call
		private HttpMethods m_method; // The method of the call.  Use polymorphic constructors to set.
		private HttpVersions m_version = HttpVersions.HttpV11; // Currently only HTTP 1.1 is supported by iOS, Flash and Android.  Use polymorphic constructors to set.
		private byte[] m_data; // Binary data that represents the request.  This can be any format.  If a body already exists, it will not be changed.
		private Hashtable m_headers = new Hashtable(); // Hashtable of all the headers sent with this http call.  
		private int m_call_id = -1; // Unique identification number for parent: connection manager
		private Exception m_error;

		private byte[] m_response_data; //response data is the binary response of the server
		private string m_thread_name = String.Empty;

		private int m_response_status = -1; // web page status.
		private Hashtable m_response_headers;

		protected volatile bool m_thread_call_error = true;

		[DllImport("renleria")]
		private static extern string _renleria_get_http_call_data(int call_id);
		[DllImport("renleria")]
		private static extern void _renleria_remove_http_call(int call_id);
		[DllImport("renleria")]
		private static extern string _renleria_get_http_call_error(int call_id);
		[DllImport("renleria")]
		private static extern string _renleria_get_http_call_headers(int call_id);
		[DllImport("renleria")]
		private static extern int _renleria_get_http_call_status(int call_id);

		#region Success/Fail listeners:
		protected Action<GCHttpCall> m_success_listeners;
		protected Action<GCHttpCall> m_failure_listeners;
		#endregion

		static GCHttpCall() {
			s_plugin_class = new AndroidJavaClass(JAVA_UNITY_HTTPCALL_CLASS);
		}

		/// <summary>
		/// Constructor of the GCHttpCall.  There are polymorphic constructors for setting the data parameters.
		/// </summary>
		/// <param name='uri'>
		/// URL.
		/// </param>
		/// <param name='method'>
		/// Method.
		/// </param>
		public GCHttpCall(string uri, HttpMethods method = HttpMethods.GET, string thread_name = null) : this(uri, null, method, thread_name) { }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name='uri'>
		/// URL.
		/// </param>
		/// <param name='data'>
		/// (byte) Data to push to server.  This can be any binary format.  If this is not the body that you want call this.SetHeader("content-length") to tell the serve the total number of bytes in your data.
		/// </param>
		/// <param name='method'>
		/// Method.
		/// </param>
		public GCHttpCall(string uri, byte[] data, HttpMethods method = HttpMethods.GET, string thread_name = null) {
			// A bad URI leaves Error set and returns before the call is enqueued, so no request is
			// ever made and no listener is notified.
			try {
				this.m_uri = new Uri(uri);
			} catch (Exception) {
				m_error = new GCHttpException(RenleRia.Errors.GCErrorCodes.ServerInvalidParams.ToString(), PLUGIN_DOMAIN);
				return;
			}
			this.m_data = data;
			this.m_method = method;
			this.m_thread_name = thread_name;

			// The call is handed to the manager at the end of construction, after the data, method
			// and thread name are set.
			Manager.Instance.enqueue_http_call(this);
		}

		//This will check to see if any data came from a thread.
		//Will also make a callback if there was an issue.
		public bool ThreadCallError
		{
			get {
				return m_thread_call_error;
			}				
			set {
				m_thread_call_error 	= value;
			}
		}
		/// <summary>
		/// Gets or sets the timeout in seconds.  
		/// 
		/// Note: Negative numbers will return, setting timeout to no change.
		/// </summary>
		/// <value>
		/// The time out.
		/// </value>
		public int Timeout
		{
			get {
				return m_timeout;
			} set {
				// A negative value is ignored and the old timeout kept; zero is accepted.
				if(value < 0) {
					return;
				}
				m_timeout = value;
			}
		}

		/// <summary>
		/// The identifier number of this http call
		/// </summary>
		/// <value>
		/// The call identifier.
		/// </value>
		public int CallId
		{
			get { return m_call_id; }
			set { m_call_id = value; }
		}

		/// <summary>
		/// Http method to use.
		/// </summary>
		/// <value>
		/// The method.
		/// </value>
		public HttpMethods Method
		{
			get { return m_method; }
			set { m_method = value; }
		}

		/// <summary>
		/// Http protocol version.  Currently only HTTP 1.1 is supported.
		/// </summary>
		/// <value>
		/// The protocol verion.
		/// </value>
		public HttpVersions ProtocolVerion
		{
			get { return m_version; }
			set { m_version = value; }
		}

		/// <summary>
		/// URI or URL.  Note you must include the http:// or https://.  Both URL and URI are supported.
		/// </summary>
		/// <value>
		/// The URI.
		/// </value>
		public string Uri {
			// Throws if the constructor failed to parse the URI, because m_uri stays null.
			get { return m_uri.ToString(); }
			set { try {
					// An unparseable value is ignored and the previous URI is kept.
					m_uri = new Uri(value);
				} catch(System.Exception) {
					//Invalid URI - did not set!
					//server invalid params!
				}} }

		/// <summary>
		/// (byte[]) Data containing the request body.  Note: Each element of the byte[] must represent a Char.  If you need bitwise access please use this.Data.
		/// </summary>
		/// <value>
		/// The data.
		/// </value>
		public byte[] Data
		{
			get { return m_data; }
			set { m_data = value; }
		}

		/// <summary>
		/// Error status of the http call
		/// </summary>
		/// <value>
		/// The error.
		/// </value>
		public Exception Error
		{
			get { return m_error; }
		}

		/// <summary>
		/// (byte[]) Data containing the response body. 
		/// </summary>
		/// <value>
		/// The data.
		/// </value>
		public byte[] ResponseData
		{
			get { return m_response_data; }
		}

		/// <summary>
		/// The web response status.  This can only be examined if we raise an exception.
		/// </summary>
		/// <value>
		/// The response status.
		/// </value>
		public int ResponseStatus
		{
			get { return m_response_status; }
		}

		/// <summary>
		/// Response the header of the web response.
		/// </summary>
		/// <param name='header'>
		/// Header.
		/// </param>
		public string ResponseHeader(string header) {
			if(m_response_headers == null) {
				return null;
			}
			// Response header names are looked up in lower case, matching how request headers are
			// stored.
			header = header.ToLower();
			if(!m_response_headers.ContainsKey(header)) {
				return null;
			}
			return m_response_headers[header] as string;
		}

		#region Listeners

		public void add_success_listener(Action<GCHttpCall> callback) {
			m_success_listeners += callback;
		}

		public void remove_success_listener(Action<GCHttpCall> callback) {
			m_success_listeners -= callback;
		}

		public void notify_success_listeners(GCHttpCall obj) {
			if(m_success_listeners != null) {
				m_success_listeners(obj);
			}
		}

		public void add_failure_listener(Action<GCHttpCall> callback) {
			m_failure_listeners += callback;
		}

		public void remove_failure_listener(Action<GCHttpCall> callback) {
			m_failure_listeners -= callback;
		}

		public void notify_failure_listeners(GCHttpCall obj) {
			if(m_failure_listeners != null) {
				m_failure_listeners(obj);
			}	
		}

		#endregion
		/// <summary>
		/// Connect this instance.  Start the call chain with this request.
		/// </summary>
		public void connect() {
			try {
				string headers = JSONUtility.encode_json(this.m_headers);
				string data = String.Empty;
				if(this.m_data != null) {
					// Body bytes are decoded as UTF-8 text before crossing to Java, so bytes that
					// are not valid UTF-8 will not reach the server unchanged.
					data = System.Text.Encoding.UTF8.GetString(this.m_data);
				}

				// A null plugin class sets Error and returns without notifying failure listeners.
				if(s_plugin_class == null) {
					m_error = new GCHttpException("Android plugin was not found and is null");
					return;
				}

				// The argument order here must match the Java method's parameter list; the body is
				// sent as a UTF-8 string, not raw bytes.
				s_plugin_class.CallStatic(JAVA_FUNC_START_HTTP_CALL, new object[] {get_method_str(m_method), this.m_uri.ToString(), data, this.m_timeout, this.m_call_id, headers, m_thread_name});
			} catch (Exception e) {
				m_error = e;
				notify_failure_listeners(this);
			}
		}

		protected Hashtable get_native_error() {
			string error_json = null;
			error_json = _renleria_get_http_call_error(this.m_call_id);

			if(error_json != null) {
				return JSONUtility.decode_json(error_json) as Hashtable;
			}
			return null;
		}

		protected void remove_native_call() {
			_renleria_remove_http_call(this.m_call_id);
		}

		/// <summary>
		/// Complete with error.
		/// </summary>
		public void complete_with_error() {
			Hashtable error = this.get_native_error();
			if(error == null) {
				// A missing error record or a record without a code is reported as the generic
				// server error in the plugin domain.
				m_error = new GCHttpException(UNKNOWN_SERVER_ERROR, PLUGIN_DOMAIN);
			} else {

				if(!error.ContainsKey(CODE_KEY)) {
					m_error = new GCHttpException(UNKNOWN_SERVER_ERROR, PLUGIN_DOMAIN);
				} else {

					if(!error.ContainsKey(DOMAIN_KEY)) {
						m_error = new GCHttpException( (string) error[CODE_KEY], PLUGIN_DOMAIN);
					} else {
						// A native time-out code is mapped to status 408 and Error is left unset,
						// so failure listeners see no Error for a time-out.
						if((string) error[CODE_KEY] == TIME_OUT_CONNECTION) {
							// Special case.  Normalize on ios time out connection.
							// Timed out convert to 408 Request Timeout
							this.m_response_status 	= 408;
						} else {
							// Default
							this.m_error 		= new GCHttpException( (string) error[CODE_KEY], (string) error[DOMAIN_KEY]);
						}
					}
				}	
			}

			// The native record is removed before listeners run, so listeners cannot read native
			// data for this call.
			remove_native_call();

			notify_failure_listeners(this);
		}

		/// <summary>
		/// Complete this instance and set all member variables.
		/// </summary>
		public void complete() {
			// Reads body, status and headers from the native side before removing the record; the
			// order matters because removal frees them.
			string headers = null;
			string temp_data = _renleria_get_http_call_data(this.m_call_id);
			if(temp_data != null) {
				// The response text is re-encoded as UTF-8, so a binary body will not round-trip
				// exactly.
				this.m_response_data = System.Text.Encoding.UTF8.GetBytes(temp_data);
			}
			this.m_response_status = _renleria_get_http_call_status(this.m_call_id);
			headers = _renleria_get_http_call_headers(this.m_call_id);

			if(headers != null) {
				this.m_response_headers = JSONUtility.decode_json(headers) as Hashtable;
			}
			remove_native_call();
			notify_success_listeners(this);

		}

		//stringify the method
		protected string get_method_str(HttpMethods method) {
			return HttpBase.get_method_str (method);
		}

		//stringify the http version
		protected string get_http_version(HttpVersions version) {
			return HttpBase.get_http_version (version);
		}

		/// <summary>
		/// Sets a request header to store.  If the Hashtable already contains the header, it is replaced.
		/// </summary>
		/// <param name='hkey'>
		/// Hkey.
		/// </param>
		/// <param name='hvalue'>
		/// Hvalue.
		/// </param>
		public void set_header(string hkey, string hvalue) {
			if(hkey == null || hvalue == null) {
				return;
			}
			// Keys are lower-cased and trimmed and values trimmed; a repeat key replaces the
			// earlier value, and null keys or values are ignored.
			this.m_headers[hkey.ToLower().Trim()] = hvalue.Trim();									
		}

		public string get_header(string hkey) {
			// Unlike set_header, the key is used as given, so it must already be lower case and
			// trimmed to be found.
			if(!m_headers.ContainsKey(hkey)) {
				return null;
			}
			return this.m_headers[hkey] as string;
		}
	}

}
