using System;
using Relativity.OAuth2Client.IdentityModel.Interfaces;

namespace Relativity.OAuth2Client.Interfaces.Events
{
	/// <summary>
	/// This type spells its property UtcTimestamp, while the other argument types use UtcTimeStamp.
	/// </summary>
	public interface IOAuth2ClientErrorArgs
	{
		string Message { get; }

		Exception Exception { get; }

		DateTime UtcTimestamp { get; }
	}

	public interface ITokenRequestEventArgs
	{
		/// <summary>
		/// Timestamps in these arguments are UTC.
		/// </summary>
		string Message { get; }

		DateTime UtcTimeStamp { get; }
	}

	public interface ITokenResponseEventArgs
	{
		ITokenResponse Response { get; }

		string Message { get; }

		DateTime UtcTimeStamp { get; }
	}

	public interface ITokenProviderCreatedEventArgs
	{
		ITokenProvider CreatedProvider { get; }

		string Message { get; }

		DateTime UtcTimeStamp { get; }
	}
}
