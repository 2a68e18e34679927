using System.Collections;
using UnityEngine;

/// <summary>
/// A component to wrap coroutines with other functionality.
/// </summary>
/// <description>
/// A component/class to wrap up methods of calling coroutines with other functionality for managing coroutines.
/// The object that creates the coroutine is stored with the coroutine and a way of finding out whether a coroutine is
/// currently running. The lifetime of the coroutine can be controlled by calling start_coroutine() and stop_coroutine().
/// </description>
/// @ingroup Framework
/// We use a dual iterator pattern to allow us to control the flow of the main coroutine.  A second coroutine wrapper runs the main coroutine
/// and cleans up once the main coroutine has finished.
public class CoroutineComponent : MonoBehaviour
{
	private bool m_is_coroutine_running; //< indicates whether a coroutine is running.
	private object m_calling_object; //< the object that created this coroutine/
	private string m_coroutine_name = string.Empty; //< store a name describing the coroutine.

	/// <summary>
	/// Gets the object that created this coroutine.
	/// </summary>
	public object CallingObject
	{
		get
		{
			return m_calling_object;
		}
	}
	/// <summary>
	/// Us this to find out whether this coroutine is currently running.
	/// </summary>
	/// <value>
	/// Returns true is the coroutine is running.
	/// </value>
	public bool IsCoroutineRunning
	{
		get
		{
			return m_is_coroutine_running;
		}
	}
	/// <summary>
	/// A name describing the coroutine e.g. IAPManagerAmazon.wait_hub_init.
	/// </summary>
	public string CoroutineName
	{
		get
		{
			return m_coroutine_name;
		}
	}

	/// <summary>
	/// Calls and manages the calling of the main coroutine.
	/// </summary>
	/// <param name='coroutine_result'>
	/// The return of the main coroutine.
	/// </param>
	private IEnumerator coroutine_wrapper(IEnumerator coroutine_result)
	{
		// Marks the slot busy before the inner coroutine starts, and clears it only after that
		// coroutine completes.
		m_is_coroutine_running = true;
		yield return StartCoroutine(coroutine_result);
		stop_coroutine_internal();
	}
	/// <summary>
	/// Starts the given coroutine.
	/// </summary>
	/// <returns>
	/// true if the coroutine is successfully started.
	/// </returns>
	/// <param name='calling_object'>
	/// The object that created this coroutine.
	/// </param>
	/// <param name='coroutine_name'>
	/// A name describing the coroutine e.g. IAPManagerAmazon.wait_hub_init.
	/// </param>
	/// <param name='coroutine_return_value'>
	/// Enumerator containing the main coroutine.
	/// </param>
	public bool start_coroutine(object calling_object, string coroutine_name, IEnumerator coroutine_return_value)
	{
		// Owner and name are overwritten even when the call is rejected because a coroutine is
		// already running.
		m_calling_object = calling_object;
		m_coroutine_name = coroutine_name;
		
		// check if a coroutine is already running
		if(m_is_coroutine_running)
			return false;
		
		StartCoroutine(coroutine_wrapper(coroutine_return_value));
		return true;
	}
	/// <summary>
	/// Stop all coroutines.
	/// </summary>
	public void stop_coroutine()
	{
		// Stopping an idle slot does nothing, so the manager is never told twice about the same
		// slot.
		if(!m_is_coroutine_running)
			return;
		
		// stop all the coroutines	
		StopAllCoroutines();
		stop_coroutine_internal();
	}

	//Do some clean up.
	private void stop_coroutine_internal()
	{
		//Call the manager so it can update its records.
		CoroutineManager.Instance.on_coroutine_complete(this);
		m_coroutine_name = string.Empty;
		m_calling_object = null;
		m_is_coroutine_running = false;
	}
}
