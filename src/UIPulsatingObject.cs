/*
 * Scales the object up and back a set number of times, either when pulsate is called or, with
 * continuous pulsing on, after idling long enough. Each half pulse is one coroutine that starts
 * the next, and reset, also run on disable, stops them and restores the original scale.
 */
using UnityEngine;
using System.Collections;

public class UIPulsatingObject : MonoBehaviour
{
	[SerializeField] private bool m_pulse_continuously;

	[SerializeField] private float m_seconds_to_idle_before_pulsing = 12f;
	[SerializeField] private float m_scale_factor = 1.1f;
	[SerializeField] private int m_num_times_to_pulse = 3;
	[SerializeField] private float m_time_for_scale = 1f;
	/// <summary>
	/// Ten is kept only when m_time_for_scale is not positive; otherwise Awake replaces it, so one
	/// second per half pulse gives 1.
	/// </summary>
	private float m_inverse_time_for_scale = 10f;

	private Transform m_cached_transform;
	private float m_time_spent_idling = 0f;
	private bool m_is_currently_pulsing = false;
	private Vector3 m_original_scale = Vector3.one;
	private Vector3 m_desired_scale = Vector3.one;

	private void Awake ()
	{
		if (m_time_for_scale > 0f)
		{
			m_inverse_time_for_scale = 1f / m_time_for_scale;
		}
	}

	public void set_initial_values()
	{
		m_cached_transform = transform;
		m_original_scale = m_cached_transform.localScale;
		m_desired_scale = m_original_scale * m_scale_factor;
		// Only x and y grow: an original scale of (1,1,1) with factor 1.1 gives (1.1,1.1,1).
		m_desired_scale.z = m_original_scale.z;
	}

	private void OnDisable()
	{
		this.reset();
	}

	private void Update ()
	{
		if (m_pulse_continuously)
		{
			this.update_idle_time();

			// Idle time is cleared only by reset, which runs after the last half pulse, so pulsing
			// repeats every idle period.
			if (m_time_spent_idling >= m_seconds_to_idle_before_pulsing)
			{
				this.pulsate();
			}
		}
	}

	public void pulsate()
	{
		if (!m_is_currently_pulsing)
		{
			if (m_cached_transform == null)
			{
				this.set_initial_values();
			}
			this.StartCoroutine(this.pulsate_coroutine(m_num_times_to_pulse * 2, m_desired_scale, true)); // Multiply by 2 since we do a half pulse per count.
		}
	}

	private IEnumerator pulsate_coroutine(int num_half_pulse_cycles, Vector3 ending_scale, bool get_larger)
	{
		if (num_half_pulse_cycles > 0)
		{
			m_is_currently_pulsing = true;
			Vector3 starting_scale = m_cached_transform.localScale;

			float t = 0f;

			while (t < 1f)
			{
				m_cached_transform.localScale = Vector3.Lerp(starting_scale, ending_scale, t);
				yield return new WaitForEndOfFrame();
				t += m_inverse_time_for_scale * Time.deltaTime;
			}

            m_cached_transform.localScale = ending_scale;

			// A growing half returns toward the scale it started from, a shrinking half grows
			// toward m_desired_scale; three pulses give six halves, and reaching zero calls reset.
			this.StartCoroutine(this.pulsate_coroutine(--num_half_pulse_cycles, (get_larger ? starting_scale : m_desired_scale), !get_larger));
		}
		else
		{
			this.reset();
		}
	}

	public void update_idle_time()
	{
		m_time_spent_idling += Time.deltaTime;
	}

	public void reset()
	{
		this.StopAllCoroutines();
		m_time_spent_idling = 0f;
		m_is_currently_pulsing = false;
		if(m_cached_transform)
		{
			m_cached_transform.localScale = m_original_scale;
		}
	}
}
