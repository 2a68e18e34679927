// Stand-in for NData's NguiRootContext (not the vendor's): the component that holds the view's root
// data context, or a list row's item, for the bindings below it (NguiBindings.cs).
using UnityEngine;

public class NguiRootContext : MonoBehaviour
{
	private EZData.IContext m_context;

	internal EZData.IContext Context { get { return m_context; } }

	public void SetContext(EZData.IContext context)
	{
		m_context = context;
	}
}
