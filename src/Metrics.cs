using System.Collections.Specialized;
using System.IO;
using UnityEngine;

/// <summary>
/// The analytics output. Each event tracked after initialize is one JSON line (name, category,
/// then action, label, value and parameters where given; revenue as revenue_cents), written to the
/// log and appended to MetricsData.txt in persistentDataPath, the file that a QA automation run
/// starts afresh and adds its own reports to. Events tracked before initialize are dropped.
/// </summary>
public static class Metrics
{
	private const string METRICS_FILE_NAME = "MetricsData.txt";

	private static bool s_initialized = false;

	public static void initialize(bool first_run)
	{
		s_initialized = true;
		Debug.Log("Metrics: initialized, first run: " + first_run);
	}

	public static void track_event(MetricEventData data)
	{
		OrderedDictionary record = new OrderedDictionary();
		record["name"] = data.m_name;
		record["category"] = data.m_category;
		if (data.m_action != null)
		{
			record["action"] = data.m_action;
		}
		if (data.m_label != null)
		{
			record["label"] = data.m_label;
		}
		if (data.m_value.HasValue)
		{
			record["value"] = data.m_value.Value;
		}
		if (data.m_parameters != null)
		{
			record["parameters"] = data.m_parameters;
		}
		write_record(record);
	}

	public static void track_event(RevenueEventData data)
	{
		OrderedDictionary record = new OrderedDictionary();
		record["revenue_cents"] = data.m_amount_in_cents;
		write_record(record);
	}

	private static void write_record(OrderedDictionary record)
	{
		if (!s_initialized)
		{
			return;
		}
		string line = JSONUtility.encode_json(record);
		Debug.Log("Metrics: " + line);
		File.AppendAllText(Application.persistentDataPath + "/" + METRICS_FILE_NAME, line + "\n");
	}
}
