/*
 * Keeps a GameObject switched off: while stay_disabled is set, every activation undoes itself in
 * OnEnable, and m_stay_off_forever sets that flag in Start.
 */
using UnityEngine;

public class ForceDeactivate : MonoBehaviour
{
    [SerializeField]
    private bool m_stay_off_forever = false;
    private bool m_stay_disabled = false;

    void Start()
    {
        if (m_stay_off_forever)
        {
            m_stay_disabled = true;
            gameObject.SetActive(false);
        }
    }

    //sets both the local variable for keeping track of this prop and sets the active flag
    public bool stay_disabled { 
			get { return m_stay_disabled; } 
			set { m_stay_disabled = value; gameObject.SetActive(!value); } }
	public bool stay_off_forever { set { m_stay_off_forever = value; } }

	/// <summary>
	/// Runs on each activation, so turning the object on while the flag is set switches it off
	/// again at once.
	/// </summary>
	public void OnEnable()
	{
		if (m_stay_disabled)
			gameObject.SetActive(false);
        else
            gameObject.SetActive(true);
	}
}
