using UnityEngine;

// when attached to an object this script prints messages to the console when the object's state changes.
// Often it's hard to track when objects are being instantiated and destroyed and if they are only made inactive instead of being destroyed.
public class DebugGameObjectStateChange : MonoBehaviour
{
	/// <summary>
	/// Each flag is set in the inspector to mute one lifecycle event's log line.
	/// </summary>
	[SerializeField]
	bool m_show_awake_message = true;
	
	[SerializeField]
	bool m_show_start_message = true;
	
	[SerializeField]
	bool m_show_enable_message = true;
	
	[SerializeField]
	bool m_show_disable_message = true;
	
	[SerializeField]
	bool m_show_destroy_message = true;
	
	void Awake()
	{
		if( m_show_awake_message )
		{
			// Time.time is logged so the order of events across objects can be compared; the
			// object is passed as context so clicking the log selects it.
			Debug.Log(Time.time + ": " + gameObject.name + " Awake.", gameObject );
		}
	}
	
	void Start()
	{
		if( m_show_start_message )
		{
			Debug.Log(Time.time + ": " + gameObject.name + " Start.", gameObject );
		}
	}
	
	void OnEnable()
	{
		if( m_show_enable_message )
		{
			Debug.Log(Time.time + ": " + gameObject.name + " OnEnable.", gameObject );
		}
	}
	
	void OnDisable()
	{
		if( m_show_disable_message )
		{
			Debug.Log(Time.time + ": " + gameObject.name + " OnDisable.", gameObject );
		}
	}
	
	void OnDestroy()
	{
		if( m_show_destroy_message )
		{
			Debug.Log(Time.time + ": " + gameObject.name + " OnDestroy.", gameObject );
		}
	}
}
