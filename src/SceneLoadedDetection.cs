/*
 * Waits for the end of the frame after Start, then tells GCLoadTestHandlerAndroid that loading has
 * finished; shut_down quits the application.
 */
using UnityEngine;
using System.Collections;

public class SceneLoadedDetection : MonoBehaviour 
{
	// Use this for initialization
	void Start()
	{
		StartCoroutine(loading_coroutine());
	} /* Start() */
	
	private IEnumerator loading_coroutine()
	{
		yield return new WaitForEndOfFrame();
		GCLoadTestHandlerAndroid.finished_loading();
	} /* loading_coroutine() */
	
	public void shut_down()
	{
		Application.Quit();
	}

}
