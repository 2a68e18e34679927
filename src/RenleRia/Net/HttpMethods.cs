namespace RenleRia.Net
{
	/// <summary>
	/// The request methods; each name is sent as the HTTP verb.
	/// </summary>
	public enum HttpMethods
	{
		GET,
		POST,
		HEAD
	}
}
