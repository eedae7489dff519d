using System;
using System.Net.Sockets;
using CallaRo.Core.Extensions;
using Serilog;

namespace CallaRo.Core.Backend
{
	/// <summary>
	///     Provides conventions for diagnosing common known issues,
	///     which can happen during the transfer, based on types of exception.
	/// </summary>
	internal static class CommonIssuesHinter
	{
		/// <summary>
		/// Only logs a warning and never throws; a host-not-found socket error anywhere in the
		/// inner chain is taken as a hint of lost connectivity, not proof.
		/// </summary>
		public static void Diagnose(ILogger logger, Exception ex)
		{
			if (ex.ContainsInner<SocketException>(x => x.SocketErrorCode == SocketError.HostNotFound))
			{
				logger.Warning(ex,
					$"[{nameof(CommonIssuesHinter)}] The exception contains {nameof(SocketException)} ({nameof(SocketError)}={SocketError.HostNotFound}). It *may* mean that during the transfer the machine had connectivity issues!");
			}
		}
	}
}
