using System.Collections;

/// <summary>
/// Reads a JSON object as a Hashtable; null when the text is not a JSON object.
/// </summary>
public class JSONParser
{
	public static Hashtable from_string(string json)
	{
		return JSONUtility.decode_json(json) as Hashtable;
	}
}
