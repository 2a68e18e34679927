/*
 * Converts between JSON text and plain .NET collections. decode_json parses with JsonDocument, and
 * to_value copies each element into a Hashtable, an ArrayList or a scalar. encode_json walks any
 * object recursively in write, testing its type in a fixed order.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Text.Json;

/// <summary>
/// JSON text to and from Hashtable (objects), ArrayList (arrays), string, long or double (numbers),
/// bool and null. Parsing is handed on to System.Text.Json.
/// </summary>
public class JSONUtility
{
	/// <summary>
	/// The value of the JSON text, or null when it is not JSON.
	/// </summary>
	public static object decode_json(string json)
	{
		// Empty text, malformed text and the literal null all give null, so a caller cannot tell
		// them apart.
		if (string.IsNullOrEmpty(json))
		{
			return null;
		}
		try
		{
			using (JsonDocument document = JsonDocument.Parse(json))
			{
				// to_value copies everything into managed objects before the document is disposed
				// and its pooled buffers are returned.
				return to_value(document.RootElement);
			}
		}
		catch (JsonException)
		{
			return null;
		}
	}

	public static string encode_json(object value)
	{
		StringBuilder json = new StringBuilder();
		write(json, value);
		return json.ToString();
	}

	private static object to_value(JsonElement element)
	{
		switch (element.ValueKind)
		{
			case JsonValueKind.Object:
				Hashtable table = new Hashtable();
				foreach (JsonProperty property in element.EnumerateObject())
				{
					// A duplicate key overwrites the earlier one, so the last value wins.
					table[property.Name] = to_value(property.Value);
				}
				return table;
			case JsonValueKind.Array:
				ArrayList list = new ArrayList();
				foreach (JsonElement item in element.EnumerateArray())
				{
					list.Add(to_value(item));
				}
				return list;
			case JsonValueKind.String:
				return element.GetString();
			case JsonValueKind.Number:
				long whole;
				// A number whose text fits a long stays whole: 42 gives long 42, but 42.0, 1e2 or
				// 9223372036854775808 give a double.
				return element.TryGetInt64(out whole) ? (object)whole : element.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
		}
	}

	private static void write(StringBuilder json, object value)
	{
		if (value == null)
		{
			json.Append("null");
		}
		else if (value is string || value is char || value is Enum)
		{
			json.Append(JsonSerializer.Serialize(value.ToString()));
		}
		else if (value is bool)
		{
			// Written here rather than by the IConvertible branch, which would write True or
			// False.
			json.Append((bool)value ? "true" : "false");
		}
		else if (value is IDictionary)
		{
			// Reached before the IEnumerable branch because dictionaries also enumerate; each key
			// is written through ToString.
			json.Append('{');
			bool first = true;
			foreach (DictionaryEntry entry in (IDictionary)value)
			{
				json.Append(first ? "" : ",");
				first = false;
				json.Append(JsonSerializer.Serialize(entry.Key.ToString())).Append(':');
				write(json, entry.Value);
			}
			json.Append('}');
		}
		else if (value is IEnumerable)
		{
			json.Append('[');
			bool first = true;
			foreach (object item in (IEnumerable)value)
			{
				json.Append(first ? "" : ",");
				first = false;
				write(json, item);
			}
			json.Append(']');
		}
		else if (value is float || value is double || value is decimal)
		{
			json.Append(Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture));
		}
		else if (value is IConvertible)
		{
			json.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
		}
		else
		{
			json.Append(JsonSerializer.Serialize(value.ToString()));
		}
	}
}
