/*
 * Dismisses the popup on its own once it has stayed fully shown for m_seconds_to_show seconds
 * after its show ends.
 */
using UnityEngine;
using System.Collections;

public class PopupTimed : PopupBase
{
	[SerializeField] private float m_seconds_to_show = 1.0f;
	
	protected override void on_show_end()
	{
		StartCoroutine( time_to_live() );
	}
	
	private IEnumerator time_to_live()
	{
		yield return new WaitForSeconds( m_seconds_to_show );
		
		dismiss();
	}
}
