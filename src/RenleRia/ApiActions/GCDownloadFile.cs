/*
 * Downloads a URL with a GET request and writes the response body to a local file, reporting the
 * outcome through the GCBaseAction listeners. sub_run_action checks both strings and the path
 * before it builds the call. Argument problems are reported at once and no request is sent.
 * sub_handle_callback saves the data and records success in m_downloaded. do_queue_notification,
 * handed to Manager's callback list, turns that flag into a success or failure notification.
 */
using System;
using System.IO;

using RenleRia.ApiActions.Internal;
using RenleRia.Net;
using RenleRia.Utility;

namespace RenleRia.ApiActions
{
		public class GCDownloadFile : GCBaseAction
		{
				// Missing elements
				public const int MISSING_REMOTE = 1;
				public const int MISSING_LOCAL = 2;

				// local path invalid
				public const int INVALID_LOCAL_PATH = 3;

				protected const string TEMP_PREFIX = "_temp";

				protected string m_remote_url;
				protected string m_local_path;

				protected bool m_downloaded = false;

				public GCDownloadFile ()
				{
				}

				#region Properties
				public string RemoteUrl {
						get { return m_remote_url; }
						// Null or empty values are ignored and the previous URL is kept; LocalPath
						// behaves the same way.
						set {
								if (!String.IsNullOrEmpty (value)) {
										m_remote_url = value;
								}
						}
				}

				public string LocalPath {
						get { return m_local_path; }
						set {
								if (!String.IsNullOrEmpty (value)) {
										m_local_path = value;
								}
						}
				}
				#endregion

				//=========================================================================
				// Subclassed action execution
				protected override GCHttpCall sub_run_action ()
				{
						// Prep the action
						if (String.IsNullOrEmpty (m_remote_url)) {
								notify_missing_argument_listeners (MISSING_REMOTE);
								return null;
						}
			
						if (String.IsNullOrEmpty (m_local_path)) {
								notify_missing_argument_listeners (MISSING_LOCAL);
								return null;

						}
			
						// verify that the path is valid
						try {
								// Path.GetFullPath is called only so that a malformed path throws;
								// its result is discarded.
								Path.GetFullPath (m_local_path);
						} catch (Exception) {				
								notify_failure_listeners (INVALID_LOCAL_PATH);
								return null;
						}
						GCHttpCall curCall = new GCHttpCall (m_remote_url, HttpMethods.GET, null);	
			
						return curCall;
				}
		
				//=========================================================================
				protected override void sub_handle_callback (GCHttpCall response, int status_error)
				{
						// We don't care what the server responds, as long as it is not an error status
						if (response != null && status_error == 0) {
								// Reached only with a response and a zero status_error, which
								// GCBaseAction.handle_callback passes for statuses below 400. A
								// null body or a failed FileUtils.safe_save leaves m_downloaded
								// false.
								byte[] responseData = response.ResponseData;
						

								// if an actual response, write this to disk
								if (responseData != null) {
				
										// Save the data
										if (FileUtils.safe_save (m_local_path, responseData)) {
												m_downloaded = true;
										}
								}
						}

						Manager.Instance.add_callback (do_queue_notification);
				}
		
				//=========================================================================
				protected override void do_queue_notification ()
				{			
						if (m_downloaded) {
								// Both branches pass null, so listeners learn only success or
								// failure, not the saved path.
								notify_success_listeners (null);
						} else {
								notify_failure_listeners (null);
						}
				}
		
		}
}
