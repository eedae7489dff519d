using System;

namespace Relativity.OAuth2Client.Interfaces
{
	/// <summary>
	/// Client credentials and the time allowed for one call to the token service.
	/// </summary>
	public interface IOAuth2ClientConfiguration
	{
		TimeSpan TimeOut { get; }

		string ClientId { get; }

		string ClientSecret { get; }
	}
}
