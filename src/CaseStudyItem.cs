/// <summary>
/// Wraps one CaseStudyData for the menu: the study name, the name of the chosen case and one
/// CaseItem for each case name. Opening it makes it the selected study in AutomationSetup and
/// selects its chosen case. Picking a CaseItem writes that index back into the shared
/// CaseStudyData, which AutomationSetup later saves to PlayerPrefs.
/// </summary>
public class CaseStudyItem : EZData.Context
{
    private readonly EZData.Property<string> _privateStudyNameProperty = new EZData.Property<string>();
    public EZData.Property<string> StudyNameProperty
    {
        get
        {
            return _privateStudyNameProperty;
        }
    }
    public string StudyName
    {
        get
        {
            return StudyNameProperty.GetValue();
        }
        set
        {
            StudyNameProperty.SetValue(value);
        }
    }

    private readonly EZData.Property<string> _privateCurrentCaseNameProperty = new EZData.Property<string>();
    public EZData.Property<string> CurrentCaseNameProperty
    {
        get
        {
            return _privateCurrentCaseNameProperty;
        }
    }
    public string CurrentCaseName
    {
        get
        {
            return CurrentCaseNameProperty.GetValue();
        }
        set
        {
            CurrentCaseNameProperty.SetValue(value);
        }
    }

    private readonly EZData.Collection<CaseItem> _privateCaseList = new EZData.Collection<CaseItem>(false);
    public EZData.Collection<CaseItem> CaseList
    {
        get
        {
            return _privateCaseList;
        }
    }
    //-------------------

    CaseStudyData m_data;

    public CaseStudyItem(CaseStudyData data)
    {
        m_data = data;
        StudyName = m_data.name;
        // Needs chosen_case to be a valid index into cases; the default of -1 would throw, so
        // AutomationSetup fills in chosen_case before building the item.
        CurrentCaseName = m_data.cases[m_data.chosen_case];

        foreach (string case_name in m_data.cases)
        {
            CaseItem case_item = new CaseItem(this);
            case_item.CaseName = case_name;
            CaseList.Add(case_item);
        }
    }

    public void open_case_study()
    {
        AutomationSetup setup = AutomationSetup.Instance;
        if (setup != null)
        {
            setup.change_case_study(this);
        }

        // Selects the stored case even when the call above has just deselected this study.
        CaseList.SelectItem(m_data.chosen_case);
    }

    public void set_selected_case(CaseItem item)
    {
        // Clicking the case that is already selected does nothing; otherwise its position becomes
        // chosen_case, so the third item gives 2.
        if (CaseList.SelectedItem != item)
        {
            for (int i = 0; i < CaseList.Count; ++i)
            {
                if (CaseList.GetItem(i) == item)
                {
                    CaseList.SelectItem(i);
                    m_data.chosen_case = i;
                    CurrentCaseName = item.CaseName;
                    break;
                }
            }
        }
    }
}
