/*
 * List entry for a theme. It copies the theme's name into a bindable property and, when selected,
 * passes itself to AutomationSetup.select_theme if an instance exists.
 */
using UnityEngine;
using EZData;

public class ThemeItem : Context {
    public ThemeItem(Theme theme) {
        // Field initializers run before this body, so the property already exists when the name is
        // set.
        ThemeName = theme.Name;
    }
    private EZData.Property<string> _privateThemeNameProperty = new Property<string>();
    public EZData.Property<string> ThemeNameProperty
    {
        get
        {
            return _privateThemeNameProperty;
        }
    }

    public string ThemeName
    {
        get
        {
            return ThemeNameProperty.GetValue();
        }
        set
        {
            ThemeNameProperty.SetValue(value);
        }
    }

	public void select_theme() {
		AutomationSetup automation_setup = AutomationSetup.Instance;
		if(automation_setup != null)
			automation_setup.select_theme(this);
	}
}
