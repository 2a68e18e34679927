/*
 * Carries one analytics event as immutable data. Every public constructor forwards to the private
 * one and fills the parts it does not take with null. The fields are internal and readonly, so
 * they are set only there.
 */
using System.Collections.Generic;

/// <summary>
/// One analytics event: a name and a category, with an optional action, label, whole-number value
/// and string parameters. A value of 0 is a value; an event built without one has none.
/// </summary>
public class MetricEventData
{
	internal readonly string m_name;
	internal readonly string m_category;
	internal readonly string m_action;
	internal readonly string m_label;
	internal readonly int? m_value;
	internal readonly Dictionary<string, string> m_parameters;

	public MetricEventData(string name, string category)
		: this(name, category, null, null, null, null)
	{
	}

	public MetricEventData(string name, string category, Dictionary<string, string> parameters)
		: this(name, category, null, null, null, parameters)
	{
	}

	/// <summary>
	/// Overloads are chosen by argument type: ("tap", "ui", 5) lands here and sets value 5 with no
	/// action. A bare null as the third argument matches both the string and the Dictionary
	/// overloads, so the call does not compile.
	/// </summary>
	public MetricEventData(string name, string category, int value)
		: this(name, category, null, null, value, null)
	{
	}

	public MetricEventData(string name, string category, int value, Dictionary<string, string> parameters)
		: this(name, category, null, null, value, parameters)
	{
	}

	public MetricEventData(string name, string category, string action)
		: this(name, category, action, null, null, null)
	{
	}

	public MetricEventData(string name, string category, string action, Dictionary<string, string> parameters)
		: this(name, category, action, null, null, parameters)
	{
	}

	public MetricEventData(string name, string category, string action, int value)
		: this(name, category, action, null, value, null)
	{
	}

	public MetricEventData(string name, string category, string action, int value, Dictionary<string, string> parameters)
		: this(name, category, action, null, value, parameters)
	{
	}

	public MetricEventData(string name, string category, string action, string label)
		: this(name, category, action, label, null, null)
	{
	}

	public MetricEventData(string name, string category, string action, string label, Dictionary<string, string> parameters)
		: this(name, category, action, label, null, parameters)
	{
	}

	public MetricEventData(string name, string category, string action, string label, int value, Dictionary<string, string> parameters)
		: this(name, category, action, label, (int?)value, parameters)
	{
	}

	private MetricEventData(string name, string category, string action, string label, int? value, Dictionary<string, string> parameters)
	{
		m_name = name;
		m_category = category;
		m_action = action;
		m_label = label;
		m_value = value;
		// The caller's dictionary is stored by reference, so later changes to it show up in this
		// event.
		m_parameters = parameters;
	}
}
