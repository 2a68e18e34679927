/// <summary>
/// Writes a Hashtable, list or value as JSON text, as a call or an extension method.
/// </summary>
public static class MiniJsonExtensions
{
	public static string to_json(this object value)
	{
		return JSONUtility.encode_json(value);
	}
}
