/*
 * Shows a download fraction on an optional slider and as a whole-percent label; either part may be
 * missing.
 */
using UnityEngine;

public class UIDownloadProgress : MonoBehaviour {
	[SerializeField] private UISlider				m_progress_bar;
	[SerializeField] private UILabel				m_progress_label;

	public float ProgressFillAmount {
		get { return m_progress_bar != null ? m_progress_bar.value : 0; } 
		set {
			if(m_progress_bar != null) {
				m_progress_bar.value = value;
			}
			if (m_progress_label != null) {
				// Value is scaled to percent and formatted with at least two digits: 0.05 gives
				// "05%", 0.5 gives "50%" and 1 gives "100%".
				m_progress_label.text = (value*100).ToString("00")+"%";
			}
		}
	}

	public void update_progress_amount(float progress_amount) {
		ProgressFillAmount = progress_amount;
	}
}
