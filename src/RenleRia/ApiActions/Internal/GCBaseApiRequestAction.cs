/*
 * Signs API requests and checks signed JSON responses before handing their data element to
 * subclasses. sub_run_action lets prep_action fill m_body and adds appid and nonce query values.
 * It then builds a key with Crypto.gc_hash_crypt over the body hash and the query values. It sends
 * a GET, or a POST with a JSON body when m_body is not empty. sub_handle_callback rejects error
 * statuses, non-object JSON, server error elements, and responses missing data or key. It then
 * recomputes the key over the data's key names and compares it with the one received. Outcomes are
 * stored in m_error and m_response and delivered later by do_queue_notification.
 */
using System;
using System.Collections;
using System.Text;
using RenleRia.Net;
using RenleRia.Errors;
using RenleRia.Utility;

namespace RenleRia.ApiActions.Internal
{
		// Extension of BaseAction with API requests
		public class GCBaseApiRequestAction : GCBaseAction
		{
				// Defined constants used by subclasses to extract items from the response data
				//=========================================================================
				// Error element Key name
				protected const string ERROR_KEY = "err";

				// Error Code element key name
				protected const string ERROR_CODE_KEY = "code";

				// Error Message element key name
				protected const string ERROR_MESSAGE_KEY = "message";

				// Data element key name
				protected const string DATA_KEY = "data";

				// Key element key name
				protected const string KEY_KEY = "key";
			
				// Body element key name
				protected const string BODY_KEY = "body";

				// appid element key name
				protected const string APPID_KEY = "appid";
			
				// Nonce element key name
				protected const string NONCE_KEY = "nonce";
			
				// Query element key name
				protected const string QUERY_KEY = "query";

				// Special stuff that needs to get removed from the output
				protected const string KEY_STR_COMMA = ",\"key\"";
				protected const string KEY_STR_NO_COMMA = "\"key\"";
				/// <summary>
				/// Number of characters after the key marker that extract_key also cuts, on top of
				/// the marker itself.
				/// </summary>
				protected const int KEY_STR_REMAINING_LENGTH = 16;

				// Query string delimiters
				protected const string QUERY_DELIMITER = "?";
				protected const string QUERY_PARAM_DELIMITER = "&";
				protected const string QUERY_PARAM_ASSIGN = "=";

				// Headers
				protected const string ACCEPTS_HEADER = "Accepts";
				protected const string CONTENT_HEADER = "Content-type";
			
				// MIMETYPES
				protected const string ACCEPTS_TYPE = "application/json";
				protected const string CONTENT_TYPE = "application/json";

				// Response Data
				protected object m_response;

				// Response Error value
				protected bool m_error;

				// Body for API calls
				protected Hashtable m_body = new Hashtable ();
				/// <summary>
				/// Query values sent as URL parameters; appid, nonce and key are written into it on
				/// every run.
				/// </summary>
				protected Hashtable m_query = new Hashtable ();

				//=========================================================================
				// Actions
				public GCBaseApiRequestAction ()
				{
				}

				private string build_query_params ()
				{
						StringBuilder sb = new StringBuilder ();
			
						foreach (DictionaryEntry e in m_query) {
								// Each pair is prefixed with &, so the result starts with & and
								// the URL looks like base?&appid=...&nonce=.... The order follows
								// Hashtable enumeration, which is not guaranteed.
								sb.Append (QUERY_PARAM_DELIMITER + e.Key + QUERY_PARAM_ASSIGN + e.Value.ToString ());
						}
						
						return sb.ToString ();
				}
				//=========================================================================
				// Subclassed action execution
				protected override GCHttpCall sub_run_action ()
				{
						// Prep the action

						prep_action ();
						// add the query values for the request
						m_query [APPID_KEY] = Manager.AppId.ToString ();
						// The nonce is the gc_md5 of the device id joined with the current epoch
						// timestamp, so it changes between runs.
						m_query [NONCE_KEY] = (Crypto.gc_md5 (Manager.Instance.DeviceId + DateTimeUtils.get_epoch_utc_timestamp ()));

						HttpMethods httpMethod = HttpMethods.GET;
						string bodyStr = null;
						// A copy of the body collects the signing keys, so the hash entries added
						// below never reach m_body or the sent JSON.
						Hashtable checkedValues = new Hashtable (m_body);
						
						if (m_body.Count > 0) {
								// encode the body
								bodyStr = MiniJsonExtensions.to_json (checkedValues);
								// The same collapsed text is both hashed and sent, so the hash
								// matches the bytes in the request.
								bodyStr = bodyStr.Replace (", ", ",");
								string bodyHash = Crypto.gc_md5 (bodyStr);
								// The body hash is added as its own key, so it joins the list of
								// names that get signed.
								checkedValues [bodyHash] = bodyHash;
								httpMethod = HttpMethods.POST;
						}

						foreach (DictionaryEntry e in m_query) {
								// Query values, not their names, are added as signing keys, each
								// mapped to itself.
								checkedValues [e.Value] = e.Value;
						}

						string salt = Crypto.generate_crypt_salt ();
						string[] keysArray = HashtableUtils.get_keys_string_array (checkedValues);
						// A fresh salt from Crypto.generate_crypt_salt and all the collected key
						// strings produce the request key, which is sent as the key parameter.
						string key = Crypto.gc_hash_crypt (salt, keysArray);
			
		
						m_query [KEY_KEY] = key;

						
						// construct the url
						string url = m_server_url + QUERY_DELIMITER + build_query_params ();

		
						// The body bytes are the UTF-8 encoding of the collapsed JSON, or null for
						// a GET.
						GCHttpCall curCall = new GCHttpCall (url, bodyStr == null ? null : System.Text.Encoding.UTF8.GetBytes (bodyStr), httpMethod, this.GetType ().Name);
						curCall.set_header (ACCEPTS_HEADER, ACCEPTS_TYPE);
						curCall.set_header (CONTENT_HEADER, CONTENT_TYPE);

						return curCall;
				}

				//=========================================================================
				// Implement by subclasses to add the needed body elements
				// Can be overridden to do nothing
				protected virtual void prep_action ()
				{
				}
		
				//=========================================================================
				// Implement to handle the API's callback
				protected override void sub_handle_callback (GCHttpCall response, int status_error)
				{
			
						Hashtable curData = null;
						if (response == null) {
								// A null response comes from rerun_action after the retry limit,
								// and its status (for example 599) is passed through as the error
								// payload.
								sub_callback_failure (status_error, response);
								return;
						}
						
						// check for an HTTP error status (404 and above)
						if (response.ResponseStatus >= 404) {

								// Only statuses of 404 and above are rejected here; 400 to 403
								// continue to the body checks below.
								sub_callback_failure (GCErrorCodes.UknownServerError, response);

								return;
						}

						// make sure we have something to work with here...
						if (response.ResponseData == null) {

								sub_callback_failure (GCErrorCodes.UknownServerError, response);
								return;
						}

						// the response data needs to be an object; if it's not
						object genericData = JSONUtility.decode_json (System.Text.Encoding.UTF8.GetString (response.ResponseData));
						// A JSON array, string or number decodes to something other than a
						// Hashtable and is reported as MalformedJSON.
						Hashtable returnData = genericData as Hashtable;
						if (returnData == null) {
								sub_callback_failure (GCErrorCodes.MalformedJSON, response);
								return;
							
						}
			
						// check for an error element on the response
						if (returnData.ContainsKey (ERROR_KEY)) {

								// make sure the error element we are retrieving is valid
								string errCode = (string)((Hashtable)returnData [ERROR_KEY]) [ERROR_CODE_KEY];
				
								// Any non-empty error code ends as UknownServerError; an empty or
								// missing code counts as malformed JSON.
								if (String.IsNullOrEmpty (errCode)) {
										sub_callback_failure (GCErrorCodes.MalformedJSON, response);
										return;
								}

								// We have an error code here... do something with it.
								// We'll do a different bit on failure to make the error easily recognizable
								sub_callback_failure (GCErrorCodes.UknownServerError, response);
								return;
						}
				
						// check for required output data elements
						if (!returnData.ContainsKey (DATA_KEY)) {
								sub_callback_failure (GCErrorCodes.MalformedJSON, response);
								return;
						}
			
						if (!returnData.ContainsKey (KEY_KEY)) {
								sub_callback_failure (GCErrorCodes.MalformedJSON, response);
								return;
						}
						
						// At this point, we're out of the woods from a structural perspective
						curData = returnData [DATA_KEY] as Hashtable;

						if (curData == null) {
								sub_callback_failure (GCErrorCodes.MalformedJSON, response);
								return;
						}
			
						// The raw response text, with the key entry cut out, is hashed. That md5
						// is added to data as both key and value, so the check covers the body
						// text as well as the data's key names.
						string curKey = extract_key (System.Text.Encoding.UTF8.GetString (response.ResponseData));

						curKey = Crypto.gc_md5 (curKey);
						String validationKeyStr = (string)returnData [KEY_KEY];
			
						
						curData.Add (curKey, curKey);
						
						// A key entry inside data is dropped so it is not counted among the signed
						// names.
						curData.Remove (KEY_KEY);
						string[] curKeysArray = new string[curData.Keys.Count];
						int i = 0;
						foreach (DictionaryEntry ele in curData) {
								curKeysArray [i++] = ele.Key.ToString ();
						}
						
						// The received key serves as the salt for gc_hash_crypt, so a matching
						// response reproduces exactly that string.
						string resultValidationKeyStr = Crypto.gc_hash_crypt (validationKeyStr, curKeysArray);
						
						// The helper md5 entry is removed before the data is passed on, whatever
						// the result of the check.
						curData.Remove (curKey);
						// Verify the key matches
						if (resultValidationKeyStr != validationKeyStr) {
								// Any mismatch ends as PossibleForgedResponse, and no data is
								// passed on.
								sub_callback_failure (GCErrorCodes.PossibleForgedResponse, response);
								return;
						}
			
						sub_callback_success (curData, response);
				}
		
				//=========================================================================
				protected override void do_queue_notification ()
				{
						// Failure listeners get the error code or status; success listeners get
						// the data.
						if (m_error) {
								notify_failure_listeners (m_response);
						} else {
								notify_success_listeners (m_response);
						}
				}
		
				//=========================================================================
				// Success and failure - these can be completely overridden by subclasses
				// to handle the data in whatever way makes sense for them
				//
				// sub_callback_success gets the extracted "data" element from the API call
				protected virtual void sub_callback_success (object data, GCHttpCall response)
				{
						m_error = false;
						// The fields are set before queue_notification so the deferred
						// do_queue_notification reads this outcome.
						m_response = data;
						queue_notification ();
				}
		
				//=========================================================================
				// sub_callback_failure gets the error data (if any) from the API call
				protected virtual void sub_callback_failure (object error, GCHttpCall response)
				{
						m_error = true;
						m_response = error;
						queue_notification ();
				}
		
				//=========================================================================
				// Data Extraction
		
				//=========================================================================
				// Extracts the key value from a JSON response
				protected string extract_key (String the_str)
				{
						string keyStr;
						int index = the_str.IndexOf (KEY_STR_COMMA);
						int extractLength = KEY_STR_COMMA.Length;
						if (index == -1) {
								index = the_str.IndexOf (KEY_STR_NO_COMMA);
								extractLength = KEY_STR_NO_COMMA.Length;
								if (index == -1) {
										// With no key marker found, the text is returned
										// unchanged.
										return the_str;
								}
						}
						// Example: the ,"key" marker is 6 characters, so 22 characters are cut
						// from its start, covering the marker and 16 more.
						extractLength += KEY_STR_REMAINING_LENGTH;
			
						keyStr = the_str.Substring (index, extractLength);
						// Replace removes every occurrence of the cut text, not only the first.
						return the_str.Replace (keyStr, string.Empty);
				}

		}
}
