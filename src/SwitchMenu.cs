/*
 * Pressing this NGUI button shows one panel and hides another. Either panel may be left
 * unassigned, and that step is then skipped.
 */
using UnityEngine;

public class SwitchMenu : UnityEngine.MonoBehaviour
{
 
	[SerializeField]
	private GameObject currentPanelObject;
 
    [SerializeField]
    private GameObject nextPanelObject;
 
	void OnClick(){
 
        if( nextPanelObject ){
            // The next panel is activated before the current one is deactivated.
            NGUITools.SetActive( nextPanelObject, true );
        }
 
		if( currentPanelObject ){
            NGUITools.SetActive( currentPanelObject, false );
        }
	}
}
