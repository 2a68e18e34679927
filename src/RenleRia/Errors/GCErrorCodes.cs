namespace RenleRia.Errors
{
	/// <summary>
	/// Why a RenleRia call failed; NoErr when it did not.
	/// </summary>
	public enum GCErrorCodes
	{
		NoErr,
		NullOrEmptyParameter,
		ObjectNotHashtable,
		ObjectNotErrorCode,
		MalformedJSON,
		ServerInvalidParams,
		ServerTimeoutUnreachable,
		UknownServerError,
		PossibleForgedResponse
	}
}
