// Stand-in for NData's NguiRootContext (not the vendor's): the component that holds the view's root
// data context. There are no binding components, so nothing in a view reads it.
using UnityEngine;

public class NguiRootContext : MonoBehaviour
{
	private EZData.IContext m_context;

	public void SetContext(EZData.IContext context)
	{
		m_context = context;
	}
}
