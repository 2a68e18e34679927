using UnityEngine;

public class AutomaticRotation : MonoBehaviour {
	#region Unity Methods
	private void Start() {
		// Perform some caching to not waste memory accessing unnecessary components.
		m_trans = transform;
	}
	
	/// <summary>
	/// Frame-rate independent: the default -5 degrees per second turns 5 degrees per second in the
	/// negative direction about the forward axis.
	/// </summary>
	private void Update() {
		if(m_is_rotating){
		// Rotate the background using the amoung of passed time since the last frame, so the movement
		// is smooth even while the framerate of the app is changing.
		m_trans.Rotate(m_axis_to_rotate_around * m_degrees_per_second * Time.deltaTime);
		}
	}
	#endregion
	
	#region Properties
	public bool Rotating {
		get {return m_is_rotating;}
		set {m_is_rotating = value;}
	}
	#endregion
	
	#region Variables
	private Transform	m_trans;
	[SerializeField]
	private float		m_degrees_per_second = -5.0f;
	[SerializeField]
	private Vector3		m_axis_to_rotate_around = Vector3.forward;
	
	private bool		m_is_rotating = true;
	#endregion
}
