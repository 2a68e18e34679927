/*
 * Decides whether a remote file is newer than a local copy. It compares the local last write time
 * with the server's Last-Modified header, fetched with a HEAD request. Both times are held as
 * epoch-based doubles. do_queue_notification always reports success, carrying MODIFIED when the
 * local time is lower and NOT_MODIFIED otherwise. Argument and path problems go to the
 * missing-argument or failure listeners with the codes above, and the action stops.
 */
using System;
using System.IO;

using RenleRia.ApiActions.Internal;
using RenleRia.Net;
using RenleRia.Utility;

namespace RenleRia.ApiActions
{
	using File = System.IO.File;
		public class GCRemoteFileCheck : GCBaseAction
		{
				// Missing elements
				public const int MISSING_REMOTE = 1;
				public const int MISSING_LOCAL = 2;
				public const int MISSING_LOCAL_FILE = 3;
				public const int PATH_IS_DIRECTORY = 4;
				public const int INVALID_LOCAL_PATH = 5;

				// Updated results
				public const string MODIFIED = "true";
				public const string NOT_MODIFIED = "false";

				protected const string LAST_MOD_HEADER = "Last-Modified";
		
				private double m_local_mod_time;
				private double m_remote_mod_time;

				private string m_remote_url = string.Empty;
				private string m_local_path = string.Empty;
		
				public GCRemoteFileCheck ()
				{
				}

				#region Properties
				public string RemoteUrl {
						get { return m_remote_url; }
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
								Path.GetFullPath (m_local_path);
						} catch (Exception) {				
								notify_failure_listeners (INVALID_LOCAL_PATH);
								return null;
						}

						// make sure our path isn't a dir
						if (Directory.Exists (m_local_path)) {
								notify_failure_listeners (PATH_IS_DIRECTORY);
								return null;
						}

						// A missing local file counts as modified: local 0 and remote 1 make 0 < 1
						// true. The notification is sent at once rather than through Manager, and
						// no request is made.
						if (!File.Exists (m_local_path)) {
								m_local_mod_time = 0D;
								m_remote_mod_time = 1D;
								do_queue_notification ();
								return null;
						}
						// get the local mod time
						System.DateTime curLocalDatetime = File.GetLastWriteTimeUtc (m_local_path);
						m_local_mod_time = DateTimeUtils.get_timestamp_from_epoch_double (curLocalDatetime);
				
						// Set up the remote check
						GCHttpCall curCall = new GCHttpCall (m_remote_url, HttpMethods.HEAD, null);	
			
						return curCall;
				}
		
				//=========================================================================
				protected override void sub_handle_callback (GCHttpCall response, int status_error)
				{
			
						// A null response or any error status sets both times to 0. Since 0 < 0 is
						// false, listeners get NOT_MODIFIED rather than a failure.
						if (response == null || status_error != 0) {
								m_local_mod_time = 0D;
								m_remote_mod_time = 0D;
						} else {
								string lastModDate = null;
						
								// get the last modified header
								lastModDate = response.ResponseHeader (LAST_MOD_HEADER);
			
								// convert the datetime to a timestamp
								DateTime curDate = Convert.ToDateTime (lastModDate);
						
								// The header text is parsed with Convert.ToDateTime, which uses
								// the current culture's date rules. The parsed value is then
								// turned into the same timestamp form as the local time.
								m_remote_mod_time = DateTimeUtils.get_timestamp_from_epoch_double (curDate);

						}

						Manager.Instance.add_callback (do_queue_notification);
				}
		
				//=========================================================================
				protected override void do_queue_notification ()
				{
						// Example: local 1000.0 and remote 1500.5 give MODIFIED; equal times give
						// NOT_MODIFIED.
						if (m_local_mod_time < m_remote_mod_time) {
								notify_success_listeners (MODIFIED);
						} else {
								notify_success_listeners (NOT_MODIFIED);
						}
				}
		
		}
}
