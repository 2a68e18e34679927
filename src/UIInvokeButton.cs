/*
 * On click, calls the named method on the assigned script through Unity's Invoke with no delay,
 * and does nothing if either is unset.
 */
using UnityEngine;

public class UIInvokeButton : UIButtonBase 
{
	[SerializeField]
	private MonoBehaviour m_script_to_invoke_method_on = null;

	[SerializeField]
	private string m_method_to_invoke = string.Empty;
	
	protected override void OnClick()
	{
		if(m_script_to_invoke_method_on != null && !string.IsNullOrEmpty(m_method_to_invoke))
		{
			m_script_to_invoke_method_on.Invoke(m_method_to_invoke, 0.0f);
		}
	}
}
