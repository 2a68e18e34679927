/*
 * Base class for actions that may send one HTTP call and report the result through three listener
 * lists: success, failure and missing argument. run_action asks the subclass for a GCHttpCall
 * through sub_run_action and routes both outcomes of that call into handle_callback. On status
 * 599, handle_callback moves the action to Manager's waiting list; otherwise it passes the result
 * to sub_handle_callback. rerun_action retries a requeued action after m_retry_wait_time seconds
 * and gives up after m_max_retries reruns. Subclasses defer their final notification through
 * queue_notification and do_queue_notification.
 */
using System;
using RenleRia.Net;
using RenleRia.Errors;

namespace RenleRia.ApiActions.Internal
{
		public class GCBaseAction
		{
				public const short REMOVE_ACTION = -1;
				public const short NO_ACTION = 0;
				public const short RUN_ACTION = 1;
				protected const double DEFAULT_RETRY_WAIT_TIME = 20D;
				protected const int DEFAULT_MAX_RETRIES = 5;
				private Action<GCBaseAction, object> m_success_listeners;
				private Action<GCBaseAction, object> m_failure_listeners;
				private Action<GCBaseAction, object> m_missing_argument_listeners;
				protected int m_retry_count = 0;
				protected bool m_requeued = false;
				protected string m_server_url = Manager.ServerBaseUrl;
				protected int m_max_retries = DEFAULT_MAX_RETRIES;
				/// <summary>
				/// Set when the action is built and reset on each 599, so the wait in rerun_action
				/// counts from the latest server-not-responding result.
				/// </summary>
				protected DateTime m_last_try = DateTime.Now;
				protected double m_retry_wait_time = DEFAULT_RETRY_WAIT_TIME;

				#region Action Methods
				public GCBaseAction ()
				{

				}
				#endregion
				#region Properties


				public string ServerBaseUrl {
						get { return m_server_url;}
						set {
								if (!String.IsNullOrEmpty (value)) {
										m_server_url = value;
										if (!m_server_url.EndsWith ("/")) {
												m_server_url += "/";
										}
								}
						}
				}


				#endregion
		
				#region Property Change Listeners

				//=========================================================================
				// Success
				public void add_success_listener (Action<GCBaseAction, object> the_listener)
				{
						m_success_listeners += the_listener;
				}

				public void remove_success_listener (Action<GCBaseAction, object> the_listener)
				{
						m_success_listeners -= the_listener;
				}

				public void notify_success_listeners (object the_object)
				{
			
						// The multicast delegate calls every registered listener in order, passing
						// this action and the payload. With no listeners registered, nothing
						// happens.
						if (m_success_listeners != null) {
								m_success_listeners (this, the_object);
						}
				}

				//=========================================================================
				// Failure
				public void add_failure_listener (Action<GCBaseAction, object> the_listener)
				{
						m_failure_listeners += the_listener;
				}
		
				public void remove_failure_listener (Action<GCBaseAction, object> the_listener)
				{
						m_failure_listeners -= the_listener;
				}

				public void notify_failure_listeners (object the_object)
				{
			
						if (m_failure_listeners != null) {
								m_failure_listeners (this, the_object);
						}
				}

				//=========================================================================
				// Missing Argument
				public void add_missing_argument_listener (Action<GCBaseAction, object> the_listener)
				{
						m_missing_argument_listeners += the_listener;
				}
		
				public void remove_missing_argument_listener (Action<GCBaseAction, object> the_listener)
				{
						m_missing_argument_listeners -= the_listener;
				}

				public void notify_missing_argument_listeners (object the_object)
				{
			
						if (m_missing_argument_listeners != null) {
								m_missing_argument_listeners (this, the_object);
						}
				}
				#endregion		

				//=========================================================================
				// HTTP Callback
				protected void handle_callback (GCHttpCall response)
				{	
						// remove the request from the running list
						Manager.Instance.remove_request_from_running (this);

						// clear the requeued status
						m_requeued = false;

						// check for server-not-responding error
						if (response.ResponseStatus == 599) {
								// re-schedule the request, using the waiting list:
								m_last_try = DateTime.Now;
								// Status 599 means the server did not respond, so the action is
								// not finished. It moves from Manager's running list to the
								// waiting list, m_requeued marks it, and m_last_try restarts the
								// retry wait.
								Manager.Instance.add_request_to_waiting (this);
								m_requeued = true;
						} else {
								// Statuses of 400 and up are passed on as status_error and
								// anything lower becomes 0; for example, 404 gives 404 and 200
								// gives 0.
								sub_handle_callback (response, response.ResponseStatus >= 400 ? response.ResponseStatus : 0);
						}
				}

				public void run_action ()
				{
						GCHttpCall cur_call = sub_run_action ();
			
						// if there's no http call to dispatch, cancel here
						if (cur_call == null) {
								// A null call means the subclass has finished or has already
								// notified its listeners, so nothing is connected.
								return;
						}



						// set the failure and success listeners
						cur_call.add_failure_listener (handle_callback);
						// The same handler takes both success and failure of the call, because
						// handle_callback sorts the cases by status itself.
						cur_call.add_success_listener (handle_callback);

						cur_call.connect ();
				}


				//=========================================================================
				// Queue notification of success / failure
				protected void queue_notification ()
				{
						// Notification is handed to Manager.Instance.add_callback instead of
						// running here, so listeners are called when Manager runs its callbacks.
						Manager.Instance.add_callback (do_queue_notification);
				}

				//=========================================================================
				// Re-tries the action if needed
				// Should be used to manually run rerun actions
				// 
				// returns -1 if the action has timed out
				// returns 0 if nothing was done (ie, wait interval not yet passed)
				// return 1 if the action was rerun
				public virtual short rerun_action ()
				{
						// first check to see if we've exceeded our max number of retries
						if (m_retry_count >= m_max_retries) {
								// Once m_retry_count reaches m_max_retries, the subclass gets a
								// null response with status 599 so it can report failure.
								// REMOVE_ACTION then tells the caller to drop the action. With the
								// default of 5, the call after five reruns ends here.
								sub_handle_callback (null, 599);

								return REMOVE_ACTION;
						}
				
						// Checks against time of last try
						DateTime curTime = DateTime.Now;
						double deltaTime = (curTime.Subtract (m_last_try)).TotalSeconds;

						// if we haven't called it too soon, retry now
						if (deltaTime >= m_retry_wait_time) {
								// With the default 20 seconds, a call 12 seconds after m_last_try
								// returns NO_ACTION and a call at 25 seconds reruns. The count
								// rises only when a rerun is actually started.
								run_action ();
								m_retry_count++;
								return RUN_ACTION;
						}

						return NO_ACTION;
				}

				//=========================================================================
				// Implement this function to customize the way your callback succeed/fails
				protected virtual void do_queue_notification ()
				{
				}

				//=========================================================================
				// Implement this function to customize the way your callback runs
				protected virtual void sub_handle_callback (GCHttpCall response, int status_error)
				{
				}
		
				//=========================================================================
				// Implement this function to start your action
				protected virtual GCHttpCall sub_run_action ()
				{
						// Returning null makes run_action stop without sending a request.
						return null;
				}
		}
}
