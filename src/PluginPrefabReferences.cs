using UnityEngine;


/// <summary>
/// Script that holds references to prefabs for 3rd party plugins
/// </summary>
public class PluginPrefabReferences : MonoBehaviour
{
	#region Member Variables
	[SerializeField]
	private GameObject m_ad_system;

	[SerializeField]
	private GameObject m_case_study_manager;

	[SerializeField]
	private GameObject m_gc_facebook;

	[SerializeField]
	private GameObject m_gc_load_test_handler;

	[SerializeField]
	private GameObject m_gc_twitter;
	
	[SerializeField]
	private GameObject m_sales_manager;
	
	[SerializeField]
	private GameObject m_song_plugin_hookups;
	
	[SerializeField]
	private GameObject m_tapjoy_manager;
	
	[SerializeField]
	private GameObject m_push_notifications;
	#endregion

	//
	// MonoBehaviour Functions
	//
	static PluginPrefabReferences s_instance = null;
	void Awake()
	{
		// The first instance to wake keeps the slot; later instances do not replace it.
		if (s_instance == null )
			s_instance = this;
	}
	#region Static Accessors
	/// <summary>
	/// Gets the instance.
	/// </summary>
	public static PluginPrefabReferences Instance
	{
		// Falls back to a scene search for an object named "Plugins" when accessed before Awake
		// has run.
		get
		{
			if (s_instance == null )
			{
				s_instance = GameObject.Find("Plugins").GetComponent< PluginPrefabReferences >();
			}
			
			return s_instance;
		}
	}

	/// <summary>
	/// Gets the ad system prefab.
	/// </summary>
	public static GameObject AdSystem
	{
		// These accessors read s_instance directly and skip the Instance fallback, so they need
		// Awake to have run first or Instance to have been read once.
		get { return s_instance.m_ad_system; }
	}

	/// <summary>
	/// Gets the case study manager prefab.
	/// </summary>
	public static GameObject CaseStudyManager
	{
		get { return s_instance.m_case_study_manager; }
	}

	/// <summary>
	/// Gets the Facebook prefab.
	/// </summary>
	public static GameObject GCFacebook
	{
		get { return s_instance.m_gc_facebook; }
	}

	/// <summary>
	/// Gets the load test handler prefab.
	/// </summary>
	public static GameObject GCLoadTestHandler
	{
		get { return s_instance.m_gc_load_test_handler; }
	}

	/// <summary>
	/// Gets the Twitter prefab.
	/// </summary>
	public static GameObject GCTwitter
	{
		get { return s_instance.m_gc_twitter; }
	}

	/// <summary>
	/// Gets the sales manager prefab.
	/// </summary>
	public static GameObject SalesManager
	{
		get { return s_instance.m_sales_manager; }
	}

	/// <summary>
	/// Gets the song plugin hookups prefab.
	/// </summary>
	public static GameObject SongPluginHookups
	{
		get { return s_instance.m_song_plugin_hookups; }
	}

	/// <summary>
	/// Gets the Tapjoy manager prefab.
	/// </summary>
	public static GameObject TapjoyManager
	{
		get { return s_instance.m_tapjoy_manager; }
	}

	public static GameObject PushNotifications { get { return s_instance.m_push_notifications; } }
	#endregion


}
