using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A globally accessable manager class to manage coroutines.
/// </summary>
/// <description>
/// This allows coroutines to be started via the Manager class so that there is no dependency on a game object.
/// This class creates a prefab containning a number of CoroutineComponents. All coroutine handling is done by the Manager
/// class and is detatched from previously used gameobject monobehaviours.
/// </description>
/// @ingroup Framework
public class CoroutineManager : MonoBehaviour
{										
	public const int NUM_COROUTINE_SLOTS = 40; //< The number of coroutines allowed for at the same time.
	private static CoroutineManager s_instance; // Singleton instance.
	private Queue<CoroutineComponent> m_available_coroutines; // The list of available coroutine components.

	// struct containing an object and a coroutine name for the dictionary key.
	// These are the parameters required when calling the start and stop coroutine functions.
	private struct CoroutineInfoKey
	{
		public object m_owner;
		public string m_coroutine_name;
		
		public CoroutineInfoKey(object owner, string coroutine_name)
		{
			m_owner = owner;
			m_coroutine_name = coroutine_name;
		}
	}
	
	//  Comparer for the CoroutineInfoKeys used in the dictionary
	class CoroutineInfoKeyComparer : IEqualityComparer<CoroutineInfoKey>
	{
		// all components must be matched for equals to be true
		public bool Equals(CoroutineInfoKey key1, CoroutineInfoKey key2)
		{
			// Owners are compared by reference and names by value, so two different objects with
			// the same name get separate entries.
			if(key1.m_owner == key2.m_owner && key1.m_coroutine_name == key2.m_coroutine_name)
				return true;
			return false;
		}
		public int GetHashCode(CoroutineInfoKey key)
		{
			// Throws if the owner or name is null, so both are required when starting or stopping
			// a coroutine.
			return (key.m_owner.GetHashCode() ^ key.m_coroutine_name.GetHashCode()).GetHashCode();
		}
	}

	private Dictionary<CoroutineInfoKey, CoroutineComponent> m_info_to_component = new Dictionary<CoroutineInfoKey, CoroutineComponent>();

	// used for loading the prefab if it does not exist in the scene 
	public static readonly string COROUTINE_MANAGER_NAME = "GlobalCoroutineManager";
	public static readonly string COROUTINE_MANAGER_ASSET_PATH = "Assets/Resources/GlobalCoroutineManager.prefab";
	/// <summary>
	/// Gets the single instance.
	/// </summary>
	public static CoroutineManager Instance
	{
		get
		{
			if(s_instance == null)
			{
				// try to find it in the scene
				GameObject hub_object = GameObject.Find(COROUTINE_MANAGER_NAME);
				// if manger is not found instantiate it
				if(hub_object == null)
				{
					var prefab = Resources.Load(COROUTINE_MANAGER_NAME);
					// Loads the prefab from Resources by name; if it is missing, the cast gives
					// null and the next line throws.
					hub_object = Instantiate(prefab) as GameObject;
					hub_object.name = COROUTINE_MANAGER_NAME;
				}
				s_instance = hub_object.GetComponent<CoroutineManager>();
				// if the object was not found add it to the gameobject
				if(s_instance == null)
				{
					s_instance = hub_object.AddComponent<CoroutineManager>();
				}
				
				DontDestroyOnLoad(hub_object);
			}
			
			return s_instance;
		}
	}
	
	private void Awake()
	{
		// get all components and move them to a queue
		m_available_coroutines = new Queue<CoroutineComponent>(GetComponents<CoroutineComponent>());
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
		// begin by creating key for dictionary and check to see if it exists
		CoroutineInfoKey key = new CoroutineInfoKey(calling_object, coroutine_name);
		// A second start for the same owner and name is refused while the first is still running.
		if(m_info_to_component.ContainsKey(key))
			return false;
		
		if(m_available_coroutines.Count == 0)
		{
			// The pool grows without bound, one component at a time, whenever every slot is busy.
			m_available_coroutines.Enqueue(gameObject.AddComponent<CoroutineComponent>());
		}
		CoroutineComponent component = m_available_coroutines.Dequeue();
		m_info_to_component.Add(new CoroutineInfoKey(calling_object, coroutine_name), component);
		return component.start_coroutine(calling_object, coroutine_name, coroutine_return_value);
	}
	/// <summary>
	/// Stop coroutines on all instances of calling object & given coroutine name.
	/// </summary>
	/// <param name='calling_object'>
	/// The object that created this coroutine.
	/// </param>
	/// <param name='coroutine_name'>
	/// The name describing the coroutine e.g. IAPManagerAmazon.wait_hub_init..
	/// </param>
	public void stop_coroutine(object calling_object, string coroutine_name)
	{
		// get key to find component
		CoroutineComponent component = null;
		CoroutineInfoKey key = new CoroutineInfoKey(calling_object, coroutine_name);
		if(!m_info_to_component.TryGetValue(key, out component))
			return;
		
		component.stop_coroutine();
	}
	/// <summary>
	/// Called by coroutine component when the coroutine has finished running.  Do not call.
	/// </summary>
	/// <param name='component'>
	/// Returns the coroutine component.  Do not call.
	/// </param>
	public void on_coroutine_complete(CoroutineComponent component)
	{
		m_info_to_component.Remove(new CoroutineInfoKey(component.CallingObject, component.CoroutineName));
		// put component back on queue
		m_available_coroutines.Enqueue(component);
	}
	/// <summary>
	/// Calls stop all coroutines on each component. Not confused with the Unity StopAllCoroutines() (on monobehaviour) which just deals
	/// with coroutines started on that monobehaviour. This is a global function for this the gameobject containing all the coroutine
	/// components.
	/// </summary>
	public void stop_all_coroutines()
	{
		// Stopping a component removes its entry, which invalidates the enumerator, so each pass
		// stops one entry and starts over.
		while(m_info_to_component.Count > 0)
		{
			foreach (KeyValuePair<CoroutineInfoKey, CoroutineComponent> pair in m_info_to_component)
			{
				pair.Value.stop_coroutine();
				break; // leave scope because collection has changed
			}
		}
	}
}
