/// <summary>
/// One case of a case study: the parameter that callers read to choose their behaviour, and the
/// case's index in its study, which is the value kept in PlayerPrefs to choose it.
/// </summary>
public class Case
{
	public readonly string m_parameter_name;
	public readonly int m_playerpref_id;

	public Case(string parameter_name, int playerpref_id)
	{
		m_parameter_name = parameter_name;
		m_playerpref_id = playerpref_id;
	}

	public bool matches_parameter_name(string parameter_name)
	{
		return m_parameter_name == parameter_name;
	}
}
