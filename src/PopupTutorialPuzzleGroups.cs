/*
 * A tutorial tip that runs the base show-start steps and then sets its label to the configured
 * text, when a label is assigned.
 */
using UnityEngine;

public class PopupTutorialPuzzleGroups : PopupTutorial
{
	[SerializeField] private UILabel m_text_label = null;
	[SerializeField] private string m_text_string = string.Empty;
	
	protected override void on_show_start()
	{
		base.on_show_start();

		if(m_text_label != null)
		{
			m_text_label.text = m_text_string;
		}
	}
}
