/*
 * Data-bound list entry holding a loop file name. Clicking it hands that name to AutomationSetup's
 * input automation setup, and does nothing when no AutomationSetup instance exists.
 */
using UnityEngine;
using EZData;

public class InputLoopOption : Context {
    private EZData.Property<string> _privateFileNameProperty = new Property<string>();
    public EZData.Property<string> FileNameProperty
    {
        get
        {
            return _privateFileNameProperty;
        }
    }

    public string FileName
    {
        get
        {
            return FileNameProperty.GetValue();
        }
        set
        {
            FileNameProperty.SetValue(value);
        }
    }


	public void on_click() {
		AutomationSetup automation_setup = AutomationSetup.Instance;
		if(automation_setup != null)
			automation_setup.setup_input_automation_options(FileName);
	}
}
