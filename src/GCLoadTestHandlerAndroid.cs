using UnityEngine;

/// <summary>
/// Tells the load-test plugin com.dalratec.GCLoadTestHandler that the scene has finished loading.
/// </summary>
public class GCLoadTestHandlerAndroid
{
	public static void finished_loading()
	{
		using (AndroidJavaClass plugin = new AndroidJavaClass("com.dalratec.GCLoadTestHandler"))
		{
			plugin.CallStatic("finished_loading");
		}
	}
}
