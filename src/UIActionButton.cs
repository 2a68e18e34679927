using System;
using UnityEngine;

public class UIActionButton : UIButtonBase
{
	/// <summary>
	/// Invoked with this button when it is clicked, so listeners can act on the request.
	/// </summary>
	public Action<UIActionButton> m_button_clicked_event;


	protected override void OnClick()
	{
		// A click with no listener attached does nothing.
		if( m_button_clicked_event != null )
			m_button_clicked_event( this );
	}
}
