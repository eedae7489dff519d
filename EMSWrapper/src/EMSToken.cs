/*
 * Holds an EMS session id, an error flag and message, and a result dictionary, plus enums for the
 * HTTP method and sort order.
 */
using System.Collections.Generic;
public class EMSToken
{
	public bool isError { get; set; }

	public string ErrorMessage { get; set; }

	public EMSToken() { }

	public EMSToken(string SessionId) { this.SessionId = SessionId; }

	public string SessionId { get; private set; }
	public Dictionary<string, object> resultSet { get; set; }
}

public enum HttpMethod
{
	POST,
	GET
};

public enum EMSSortOrder
{
	asc,
	desc
}
