using UnityEngine;
using System.Collections;

/// <summary>
/// Button that creates a pop-out panel in a given direction. The original panel must be disabled.
/// </summary>
public class UIPopOutMenuButton : UIButtonBase 
{
	[SerializeField] private MonoBehaviour m_coroutine_script;
	[SerializeField] private GameObject m_pop_out_panel;

	// Pop out panel variables
	[SerializeField] private Vector3 m_displacement = Vector3.zero;
	[SerializeField] private float m_movement_time = 0.5f;
	/// <summary>
	/// Flips after every move, so clicks open and close the panel in turn.
	/// </summary>
	private float m_movement_direction = 1.0f;
	private bool m_coroutine_running = false;

	protected override void OnClick()
	{
		// Start the coroutine to create the pop out menu
		if (m_pop_out_panel)
		{
			if (!m_coroutine_script)
			{
				m_coroutine_script = this;
			}
			m_coroutine_script.StartCoroutine(pop_out_movement());
		}
	}

	protected IEnumerator pop_out_movement()
	{
		// Clicks made while the panel is moving are ignored, so it can't overshoot.
		if (m_coroutine_running)
		{
			yield break;
		}
		m_coroutine_running = true;
		float inverse_movement_time = 1.0f / m_movement_time;

		Vector3 start_position = m_pop_out_panel.transform.localPosition;
		// The end point is worked out from the current spot, so the panel moves by the full
		// displacement from wherever it now sits.
		Vector3 end_position = m_pop_out_panel.transform.localPosition + (m_movement_direction * m_displacement);
		m_movement_direction *= -1.0f;

		float t = 0.0f;
		while (t < 1.0f)
		{
			m_pop_out_panel.transform.localPosition = Vector3.Lerp(start_position, end_position, t);
			yield return new WaitForEndOfFrame();
			t += Time.deltaTime * inverse_movement_time;
		}
		// The loop ends before t reaches 1, so the panel is set on the end point after it.
		m_pop_out_panel.transform.localPosition = end_position;
		m_coroutine_running = false;
	}
}
