using UnityEngine;

/// <summary>
/// Keeps the NGUI layout fitted to the screen width by scaling UIRoot.manualHeight with the
/// screen's aspect ratio.
/// </summary>
[RequireComponent(typeof(UIRoot))]
[ExecuteInEditMode]
public class NGUIHorizontalAspectRatioFixer : MonoBehaviour
{
	[SerializeField] private Camera m_camera				= null;
	private UIRoot					m_ui_root				= null;
    [SerializeField] private int    m_base_height           = 1024;
    /// <summary>
    /// Height divided by width, matching the ratio computed below even though 1.777 is the figure
    /// for 16:9 taken as width over height.
    /// </summary>
    [SerializeField] private float	m_base_aspect_ratio		= 1.7777778f; // this is the aspect ratio that the ScreenSize.anchors were made for

    [SerializeField] private int m_3_4_base_height = 1130;

    private int m_base_height_to_use = 1024;
	
	private void Awake()
	{
		m_ui_root = GetComponent<UIRoot>();
		
		if (m_camera == null)
		{
			Debug.LogError("m_camera is null.", this);
			return;
		}

		if (Mathf.Approximately(m_base_aspect_ratio, 0f))
		{
			Debug.LogError("m_base_aspect_ratio cannot be 0.", this);
			return;
		}
	}
	
	private void update_aspect_ratio()
	{
		if (m_camera == null)
		{
			return;
		}
		
		if (Mathf.Approximately(m_base_aspect_ratio, 0f))
		{
			return;
		}

        // 3:4 screens use a separate base height, 1130 by default.
        if (AspectRatios.GetAspectRatio() == MPTKAspectRatio.x3_4)
        {
            m_base_height_to_use = m_3_4_base_height;
        }
        else
        {
            m_base_height_to_use = m_base_height;
        }

		float actual_aspect_ratio = (float)m_camera.pixelHeight/(float)m_camera.pixelWidth;
		
		// Example: a 768x1024 screen gives 1.3333 / 1.7778 = 0.75, and 1024 × 0.75 = 768 for
		// manualHeight.
		float alpha = actual_aspect_ratio/m_base_aspect_ratio;
		
		m_ui_root.manualHeight = Mathf.RoundToInt(m_base_height_to_use * alpha);
	}
	
	// Use this for initialization
	private void Start()
	{
		update_aspect_ratio();
	}
	
	// Called when the script is turned ON.
	// Useful for when you need to force a script to be ON in editor (used in conjunction with [ExecuteInEditMode]).
	private void OnEnable()
	{
		update_aspect_ratio();
	}
}
