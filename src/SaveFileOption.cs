/*
 * Data-bound entry holding a file name. Clicking it sets that name as AutomationSetup's
 * AlternateFileName, and does nothing when no AutomationSetup instance exists.
 */
using UnityEngine;
using EZData;

public class SaveFileOption : Context {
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
			automation_setup.AlternateFileName = FileName;
	}
}
