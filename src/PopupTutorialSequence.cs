/*
 * A tutorial tip that walks the player through placing letters in a fixed order. After showing, it
 * waits five frames, clears the solution letters, listens for letters set into sockets, and
 * attaches the effects to the first target button, leaving only that button's collider enabled.
 * Each correct placement logs the tracking event, hides the tip's children and moves on a step;
 * after the last entry in m_fx_sequence_indices the tip dismisses. On dismissal the effects go
 * back under their recorded parents and the colliders are restored.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PopupTutorialSequence : PopupTutorial
{
	/// <summary>
	/// Entry n is the index of the letter button the player must place into socket n.
	/// </summary>
	[SerializeField] private int[] m_fx_sequence_indices = null;
	[SerializeField] private GameObject m_blocking_collider = null;
	
	private List<UILetterButton> m_ui_letter_buttons;
	private List<UILetterSocket> m_ui_letter_sockets;
	
	private int m_current_index = 0;
	
	private int CurrentValue { 
		get { 
			return m_fx_sequence_indices[Mathf.Clamp(m_current_index, 0, m_fx_sequence_indices.Length)];
		}
	}
	
	private Transform[] m_original_fx_parents;
	
	public override void init()
	{
		if (SolutionUIManager.Instance != null)
		{
			m_ui_letter_buttons = SolutionUIManager.Instance.UILetterButtonPool;
			m_ui_letter_sockets = SolutionUIManager.Instance.UILetterSocketPool;
		}
		
		// Parents are recorded before base.init so that on_dismiss_start can reattach effects that
		// change_to_button moved under letter buttons.
		m_original_fx_parents = new Transform[m_tutorial_fxs.Length];
		
		for (int index = 0; index < m_tutorial_fxs.Length; index++)
		{
			if(m_tutorial_fxs[index])
			{
				m_original_fx_parents[index] = m_tutorial_fxs[index].transform.parent;
			}
		}
		
		base.init();
	}
	
	protected override void on_show_end()
	{
		ignore_turn_off = true;
		
		base.on_show_end();
		
		StartCoroutine(wait_a_few_frames_to_remove_stray_letters());
	}
	
	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();
		
		for (int index = 0; index < m_tutorial_fxs.Length; index++)
		{
			if(m_tutorial_fxs[index])
			{
				m_tutorial_fxs[index].transform.parent = m_original_fx_parents[index];
			}
		}
		
		SolutionUIManager.s_button_set_into_socket_event -= button_set_into_socket_callback;
		
		// Disables every button collider and enables every socket collider, undoing the limits set
		// for each step.
		for (int index = 0; index < m_ui_letter_buttons.Count; index++)
		{
			m_ui_letter_buttons[index].collider.enabled = false;
		}
		
		for (int index = 0; index < m_ui_letter_sockets.Count; index++)
		{
			m_ui_letter_sockets[index].collider.enabled = true;
		}
	}

	private IEnumerator wait_a_few_frames_to_remove_stray_letters()
	{
		// Waits five end-of-frame yields before clearing the solution letters and starting at step
		// 0.
		for (int num_frames_waited = 0; num_frames_waited < 5; ++num_frames_waited)
		{
			yield return new WaitForEndOfFrame();
		}
		
		if (SolutionUIManager.Instance != null)
		{
			SolutionUIManager.Instance.clear_solution_letters();
		}
		
		SolutionUIManager.s_button_set_into_socket_event += button_set_into_socket_callback;
		
		m_current_index = 0;
		
		change_to_button(CurrentValue);
	}
	
	private void change_to_button(int index)
	{
		for (int fx_index = 0; fx_index < m_tutorial_fxs.Length; fx_index++)
		{
			if(m_tutorial_fxs[fx_index])
			{
				m_tutorial_fxs[fx_index].transform.parent = m_ui_letter_buttons[index].transform;
				m_tutorial_fxs[fx_index].transform.localPosition = MathHelper.comp_mult(Vector3.forward, m_tutorial_fxs[fx_index].transform.localPosition);
			}
		}
		
		for (int i = 0; i < m_ui_letter_buttons.Count; i++)
		{
			// Only the target button keeps an enabled collider.
			m_ui_letter_buttons[i].collider.enabled = i == index;
		}
	}
	
	private void show_next_fx()
	{
		if (MathHelper.within(m_current_index, 0, m_ui_letter_sockets.Count))
		{
			m_ui_letter_sockets[m_current_index].collider.enabled = false;
		}
		
		// Increments before the check. With indices {2, 0}, the first correct placement moves to
		// step 1 and button 0; the second makes the index 2, equal to the length, so the tip
		// dismisses.
		if (++m_current_index >= m_fx_sequence_indices.Length)
		{
			dismiss();
		}
		else
		{
			change_to_button(CurrentValue);
		}
	}
	
	private void button_set_into_socket_callback(UILetterButton button, int socket_index)
	{
		// A placement counts only when it uses the expected button in the socket for the current
		// step; for example, at step 0 with indices {2, 0}, button 2 must go into socket 0.
		if(socket_index == m_current_index && button == m_ui_letter_buttons[CurrentValue])
		{
			log_tracking_event();
			
			// Children are hidden before the blocking collider is turned on, so a blocking
			// collider that is a child still ends up active.
			NGUITools.SetActiveChildren(gameObject, false);
			
			if(m_blocking_collider != null)
				m_blocking_collider.SetActive(true);
			
			show_next_fx();
		}
	}
}
