/*
 * Forwards the event target name to a Java plugin object, fetched lazily through its class's
 * static instance method and cached in s_plugin.
 */
using UnityEngine;

//=============================================================================
// GCPluginUtilitiesAndroid
//=============================================================================
public class GCPluginUtilitiesAndroid
{
	private static AndroidJavaObject s_plugin;
	
	static private AndroidJavaObject plugin_instance()
	{
		if( s_plugin == null )
		{
			// The using block disposes only the class handle; the returned instance stays cached
			// for later calls.
			using( AndroidJavaClass cls_plugin = new AndroidJavaClass( "com.dalratec.GCPluginUtilities" ) )
			{
				s_plugin = cls_plugin.CallStatic<AndroidJavaObject>("instance");
			}
		}
			
		return s_plugin;
	}
	
	public static void set_default_event_target( string target )
	{
		plugin_instance().Call( "set_default_message_target", target );
	}
}

//! @} // Utilities
