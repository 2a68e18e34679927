using System;
using System.Globalization;

/// <summary>
/// Dates kept in the save (SaveSystem) by key, each as the text of its ticks, so a saved date reads
/// back exactly. DateTime.MinValue means "no date": saving it removes the key, so has_key is false
/// and get_date_from_key gives its default afterwards.
/// </summary>
public static class TimeUtility
{
	public static void save_date_with_key(string key, DateTime date)
	{
		if (date == DateTime.MinValue)
		{
			delete_date_with_key(key);
			return;
		}
		SaveSystem.set_string(key, date.Ticks.ToString(CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// The saved date, or default_date when the key is missing or does not hold a saved date.
	/// </summary>
	public static DateTime get_date_from_key(string key, DateTime default_date)
	{
		string saved = SaveSystem.get_string(key, null);
		long ticks;
		if (saved != null
			&& long.TryParse(saved, NumberStyles.None, CultureInfo.InvariantCulture, out ticks)
			&& ticks <= DateTime.MaxValue.Ticks)
		{
			return new DateTime(ticks);
		}
		return default_date;
	}

	/// <summary>
	/// Whether the save holds a value under the key.
	/// </summary>
	public static bool has_key(string key)
	{
		return SaveSystem.save_system_has_key(key);
	}

	public static void delete_date_with_key(string key)
	{
		SaveSystem.delete_key(key);
	}
}
