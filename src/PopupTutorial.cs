/*
 * A tutorial tip popup. On show it swaps UI panels, can call a named method on a linked script,
 * and plays its tip tween and particle effects. Two seconds after showing, it enables any scripts
 * and colliders that were held back for it. While shown, it checks once a second and dismisses
 * itself if m_main_display_popup has gone inactive, and it re-enables its effects whenever the
 * exit screen is dismissed. On dismiss it can disable the letter button colliders, hides its
 * effects, logs a tracking event once and calls a second named method. init must run first: it
 * picks the effect set for the platform and leaves the tip and its effects turned off.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PopupTutorial : PopupBase
{
	[SerializeField] private string m_method_to_invoke_on_start = string.Empty;
	[SerializeField] private string m_method_to_invoke_on_dismiss = string.Empty;
	[SerializeField] protected string m_tracking_event = string.Empty;
	[SerializeField] protected bool m_dismiss_on_hardware_button = false;
	[SerializeField] protected bool m_disable_letter_colliders_on_dismiss = false;
	[SerializeField] protected ParticleSystem[] m_tutorial_fxs;
	[SerializeField] protected ParticleSystem[] m_tutorial_fxs_for_ipad;
	[SerializeField] protected GameObject m_panel_to_dismiss_on_start = null;
	[SerializeField] protected GameObject m_panel_to_bring_in_on_start = null;
	[SerializeField] protected GameObject m_main_display_popup = null;
	
	[SerializeField] private List<MonoBehaviour> m_wait_to_enable_scripts;
	[SerializeField] private List<Collider> m_wait_to_enable_colliders;
	
	[SerializeField] private MonoBehaviour m_script_with_method_to_invoke;
	
	[SerializeField] private GameObject[] m_arrows = null;
	
	private UITweener m_tutorial_tip;
	
	/// <summary>
	/// Guards log_tracking_event so the metric is sent at most once per popup instance, even if the
	/// tip is shown again.
	/// </summary>
	private bool m_tracking_event_fired = false;
	
	public bool CanDismissOnHardwareButton { get { return m_dismiss_on_hardware_button; } }
	
	public override void init()
	{
		m_tutorial_tip = gameObject.GetComponent<UITweener>();
		
		// On bb10_tablet, m_tutorial_fxs_for_ipad replaces the default effects only when both
		// arrays are non-empty; otherwise the default set is kept and nothing is destroyed.
		if (Platforms.platform == Platform.bb10_tablet)
		{
			if(m_tutorial_fxs.Length > 0 && m_tutorial_fxs_for_ipad.Length > 0)
			{
				for (int index = 0; index < m_tutorial_fxs.Length; index++)
				{
					if(m_tutorial_fxs[index] != null)
					{
						Destroy(m_tutorial_fxs[index].gameObject);
					}
				}
				
				m_tutorial_fxs = m_tutorial_fxs_for_ipad;
			}
		}
		else
		{
			// On every other platform the alternate set is destroyed and the default set stays in
			// use.
			for (int index = 0; index < m_tutorial_fxs_for_ipad.Length; index++)
			{
				if(m_tutorial_fxs_for_ipad[index] != null)
				{
					Destroy(m_tutorial_fxs_for_ipad[index].gameObject);
				}
			}
		}
		turn_off();
	}
	
	public void refresh()
	{
		// Places effect i on letter socket i of the solution pool, then moves it 0.5 units along
		// negative local z. This expects the socket pool to have at least as many entries as there
		// are effects.
		for (int index = 0; index < m_tutorial_fxs.Length; index++)
		{
			if(m_tutorial_fxs[index])
			{
				m_tutorial_fxs[index].gameObject.transform.position = SolutionUIManager.Instance.UILetterSocketPool[index].gameObject.transform.position;
				m_tutorial_fxs[index].gameObject.transform.localPosition -= Vector3.forward * 0.5f;
			}
		}
	}
	
	public void turn_off()
	{
		gameObject.SetActive(false);
		
		set_tutorial_fx_active(false);
	}
	
	public void set_tutorial_fx_active(bool active)
	{
		for (int index = 0; index < m_tutorial_fxs.Length; index++)
		{
			if(m_tutorial_fxs[index])
			{
				m_tutorial_fxs[index].gameObject.SetActive(active);
			}
		}
	}
	
	private void exit_screen_dismissed()
	{
		// Handler for ExitScreen.s_exit_screen_dismissed. It is subscribed only between show end
		// and dismiss start, so the effects come back after the exit screen closes.
		toggle_tutorial_fx_active(true);
	}
	
	public void toggle_tutorial_fx_active(bool toggle_state)
	{
		for (int index = 0; index < m_tutorial_fxs.Length; index++)
		{
			if(m_tutorial_fxs[index])
			{
				m_tutorial_fxs[index].gameObject.SetActive(toggle_state);
			}
		}
	}
	
	protected override void on_show_start()
	{
		GameUIManager.switch_screen_gameobjects(m_panel_to_dismiss_on_start, m_panel_to_bring_in_on_start);
		
		// Calls the method by name through MonoBehaviour.Invoke, so it can be private on the
		// target. The call is skipped when either the script or the name is missing.
		if (m_script_with_method_to_invoke != null && string.IsNullOrEmpty(m_method_to_invoke_on_start) == false)
		{
			m_script_with_method_to_invoke.Invoke(m_method_to_invoke_on_start, 0f);
		}
		
		SoundManager.play_sound_static(SoundItem.SoundEnum.TUTORIAL_TIP_APPEAR);
	}
	
	protected override void on_show_end()
	{
		if (m_tutorial_tip)
		{
			m_tutorial_tip.Play(true);
		}
		
		set_tutorial_fx_active(true);
		
		// While the cross-promo is active, each arrow moves 0.085 world units left along x.
		if (m_arrows != null && InternalCrossPromoUI.PromoActive)
		{
			for (int i = 0; i < m_arrows.Length; i++)
			{
				Vector3 position = m_arrows[i].gameObject.transform.position;
				position.x -= 0.085f;
				m_arrows[i].gameObject.transform.position = position;
			}
		}
		
		gameObject.SetActive(true);
		
		StartCoroutine(wait_to_enable_scripts());

		// Added here and removed in on_dismiss_start, so the handler runs only while the tip is
		// up.
		ExitScreen.s_exit_screen_dismissed += exit_screen_dismissed;
		
		// Started by name because StopCoroutine with a string only stops coroutines that were
		// started with the string overload.
		StartCoroutine("force_continue_tutorial_coroutine");
	}
	
	protected override void on_dismiss_start()
	{
		if (m_disable_letter_colliders_on_dismiss)
		{
			//disable letter buttons colliders
			for (int i = 0; i < SolutionUIManager.Instance.UILetterButtonPool.Count; i++) {
				SolutionUIManager.Instance.UILetterButtonPool[i].collider.enabled = false;
			}
		}
		
		ExitScreen.s_exit_screen_dismissed -= exit_screen_dismissed;
		
		StopCoroutine("force_continue_tutorial_coroutine");
	}
	
	protected override void on_dismiss_end()
	{
		set_tutorial_fx_active(false);

		log_tracking_event();
		
		if (m_script_with_method_to_invoke != null && string.IsNullOrEmpty(m_method_to_invoke_on_dismiss) == false)
		{
			m_script_with_method_to_invoke.Invoke(m_method_to_invoke_on_dismiss, 0f);
		}
	}
	
	protected void log_tracking_event()
	{
		if (m_tracking_event_fired == false && string.IsNullOrEmpty(m_tracking_event) == false)
		{
			Metrics.track_event(new MetricEventData(m_tracking_event, "Tutorial"));
			m_tracking_event_fired = true;
		}
	}

	/// <summary>
	/// Two seconds after show end, enables every listed script and collider; a list that is null is
	/// skipped.
	/// </summary>
	private IEnumerator wait_to_enable_scripts()
	{
		yield return new WaitForSeconds(2f);

		if (m_wait_to_enable_scripts != null)
		{
			foreach (MonoBehaviour script in m_wait_to_enable_scripts)
			{
				script.enabled = true;
			}
		}

		if (m_wait_to_enable_colliders != null)
		{
			foreach (Collider col in m_wait_to_enable_colliders)
			{
				col.enabled = true;
			}
		}
	}
	
	/// <summary>
	/// Loops until stopped in on_dismiss_start. Each second, if m_main_display_popup is assigned
	/// but inactive in the hierarchy, it dismisses this tip.
	/// </summary>
	public IEnumerator force_continue_tutorial_coroutine()
	{
		float coroutineCheckTime = 1f;
		
		while(true)
		{
			yield return new WaitForSeconds(coroutineCheckTime);
			
			if(m_main_display_popup != null && !m_main_display_popup.activeInHierarchy)
			{
				dismiss();
			}
		}
	}
}
