/*
 * Binds the automated-scene UI. On Awake the view model creates a root data context that refers
 * back to itself and hands it to the NGUI root view.
 */
using EZData;
using UnityEngine;
using System.Diagnostics;

public class RootContextAutomatedScene : Context
{
    public RootContextAutomatedScene(MonoBehaviour viewModel)
    {
        this.ViewModelAutomatedScene = viewModel;
    }
    public MonoBehaviour ViewModelAutomatedScene { get; private set; }
}

public class ViewModelAutomatedScene : MonoBehaviour
{
    [SerializeField]
    private NguiRootContext m_view;
    [SerializeField]
    private AutomationSetup m_auto_setup;

    public RootContextAutomatedScene RootContext { get; private set; }
    public AutomationSetup AutoSetup
    {
    	get {
    		return m_auto_setup;
    	}
    	set {
    		m_auto_setup = value;
    	}
    }

    private void Awake()
    {
        RootContext = new RootContextAutomatedScene(this);
        // m_view must be assigned in the inspector, or this line throws.
        m_view.SetContext(RootContext);
    }

    /// <summary>
    /// Calls to this are compiled out outside the editor. It logs an error naming this object when
    /// no AutomationSetup is assigned.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    private void validity_checks()
    {
        if(m_auto_setup == null)        
            UnityEngine.Debug.LogError("ViewModelAutomatedScene: Automation Setup is null", this);        
    }
}
