/// <summary>
/// One selectable case name in a case study's list. It keeps its owning CaseStudyItem so that
/// set_case can hand itself back to that study, which records this item's position as the chosen
/// case.
/// </summary>
public class CaseItem : EZData.Context
{
    private readonly EZData.Property<string> _privateCaseNameProperty = new EZData.Property<string>();
    public EZData.Property<string> CaseNameProperty
    {
        get
        {
            return _privateCaseNameProperty;
        }
    }
    public string CaseName
    {
        get
        {
            return CaseNameProperty.GetValue();
        }
        set
        {
            CaseNameProperty.SetValue(value);
        }
    }

    private CaseStudyItem m_case_study;
    

    //-------------------------

    public CaseItem(CaseStudyItem case_study)
    {
        m_case_study = case_study;
    }

    public void set_case()
    {
        m_case_study.set_selected_case(this);
    }
}
