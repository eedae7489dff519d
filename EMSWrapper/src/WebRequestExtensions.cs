using System.Net;

public static class WebRequestExtensions
{
	/// <summary>
	/// Returns 4xx/5xx replies as responses instead of exceptions, so callers can inspect
	/// StatusCode.
	/// </summary>
	public static HttpWebResponse GetResponseWithoutException(this WebRequest request)
	{
		if (request == null)
		{
			throw new System.ArgumentNullException("request");
		}

		try
		{
			return request.GetResponse() as HttpWebResponse;
		}
		catch (WebException e)
		{
			// Returns null for failures that carry no response, such as DNS errors or timeouts, so
			// callers that read StatusCode then throw.
			return e.Response as HttpWebResponse; // will be null if the exception carries no response
		}
	}
}
