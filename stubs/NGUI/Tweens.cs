// Stand-in for NGUI's tweens UITweener and TweenScale, UIPlayTween and AnimationOrTween.Direction
// (not NGUI): an enabled tween runs over frames with Time.deltaTime, after its delay, from 0 to 1
// (or back), then disables itself and calls onFinished. The easing is linear.
using UnityEngine;

namespace AnimationOrTween
{
	public enum Direction
	{
		Toggle = 0,
		Forward = 1,
	}
}

public abstract class UITweener : MonoBehaviour
{
	public delegate void OnFinished(UITweener tween);

	public float delay;
	public float duration = 1.0f;
	public OnFinished onFinished;

	private float m_factor;
	private float m_direction = 1.0f;
	private bool m_delay_started;
	private float m_start_time;

	/// <summary>Runs on from where the tween is, forward to 1 or back to 0.</summary>
	public void Play(bool forward)
	{
		m_direction = forward ? 1.0f : -1.0f;
		enabled = true;
		Update();
	}

	/// <summary>Back to the start of the current direction; the delay counts again.</summary>
	public void Reset()
	{
		m_delay_started = false;
		m_factor = m_direction < 0.0f ? 1.0f : 0.0f;
		sample(m_factor);
	}

	private void Update()
	{
		if (!m_delay_started)
		{
			m_delay_started = true;
			m_start_time = Time.time + delay;
		}
		if (Time.time < m_start_time)
		{
			return;
		}
		m_factor += m_direction * (duration > 0.0f ? Time.deltaTime / duration : 1.0f);
		if (m_factor > 0.0f && m_factor < 1.0f)
		{
			sample(m_factor);
			return;
		}
		m_factor = Mathf.Clamp01(m_factor);
		sample(m_factor);
		enabled = false;
		if (onFinished != null)
		{
			onFinished(this);
		}
	}

	/// <summary>Puts the object at this point (0 to 1) of the tween.</summary>
	internal abstract void sample(float factor);
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	internal override void sample(float factor)
	{
		transform.localScale = from * (1.0f - factor) + to * factor;
	}
}

public class UIPlayTween : MonoBehaviour
{
	public AnimationOrTween.Direction playDirection = AnimationOrTween.Direction.Forward;
}
