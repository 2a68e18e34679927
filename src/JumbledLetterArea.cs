/*
 * Accepts OnDrop messages on its collider, only for the letter button currently being dragged and
 * only if its letter is not permanently solved. It marks the drop as handled, clears the shared
 * dragged reference and passes the button to the event.
 */
using UnityEngine;
using System;


[RequireComponent(typeof(BoxCollider))]
public class JumbledLetterArea : MonoBehaviour 
{
	public System.Action<UILetterButton> m_letter_button_dropped_on_jumbled_area_event;
	
	
	private void OnDrop(GameObject object_being_dropped)
	{
		UILetterButton letter_button = object_being_dropped.GetComponent<UILetterButton>();
		
		if (letter_button != null)
		{
			if (letter_button.is_letter_on_button_permanently_solved() == false)
			{
				if(letter_button == UILetterButton.WhichLetterButtonIsBeingDragged)
				
				{
					letter_button.drop_handled_by_something_else();
					
					// Clearing the reference stops other drop targets from accepting the same
					// drag.
					UILetterButton.WhichLetterButtonIsBeingDragged = null;
					
					if (m_letter_button_dropped_on_jumbled_area_event != null)
					{
						m_letter_button_dropped_on_jumbled_area_event(letter_button);
					}
				}
			}
		}
	}
}
