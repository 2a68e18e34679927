/*
 * Three HTTP version names, implicitly valued 0, 1 and 2 in order.
 */
namespace RenleRia.Net
{
	public enum HttpVersions
	{
		HttpV09,
		HttpV10,
		HttpV11
	}
}
