/*
 * A popup that scales in with tweens. init stores every TweenScale on m_tween_popup, show end
 * plays them all forward, and dismiss start resets them, so init must run before the first show.
 */
using UnityEngine;

public class PopupTween : PopupBase
{
	[SerializeField] private TweenScale m_tween_popup;
	private TweenScale[] m_tween_scales;
	
	public override void init()
	{
		m_tween_scales = m_tween_popup.GetComponents<TweenScale>();
	}
	
	protected override void on_show_end()
	{
		for (int i = 0; i < m_tween_scales.Length; i++)
		{
			m_tween_scales[i].Play(true);
		}
	}
	
	protected override void on_dismiss_start()
	{
		for (int i = 0; i < m_tween_scales.Length; i++)
		{
			m_tween_scales[i].Reset();
		}
	}
}
