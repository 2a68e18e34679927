/*
 * As the popup starts showing, writes the prefix and then the current puzzle's try-attempt count
 * into the label, if a label is assigned.
 */
using UnityEngine;

public class PopupTryAgain : PopupTween
{
	[SerializeField] private UILabel m_try_attempts_label = null;
	[SerializeField] private string m_try_attempt_prefix = string.Empty;
	
	protected override void on_show_start()
	{
		if(m_try_attempts_label != null)
		{
			m_try_attempts_label.text = m_try_attempt_prefix + PuzzleGroupManager.Instance.CurrentPuzzleTryAttempts;
		}
	}
}
