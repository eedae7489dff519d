/*
 * Turns a System.InvalidOperationException into a TapiException subtype and logs the original
 * exception at error level. When the message equals the journal-corrupted resource text, the
 * result is a TapiJournalCorruptedException with a user-facing message. Any other message becomes
 * a TapiInvalidOperationException that keeps the original message.
 */
using System;
using Microsoft.Azure.Storage;
using Relativity.TransferApi.Interfaces.Exceptions;
using Relativity.TransferApi.Interfaces.Exceptions.Adapters;
using InvalidOperationException = System.InvalidOperationException;
using Serilog;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Core.Properties;

namespace Relativity.TransferApi.Azure.Cloud.Adapters
{
	public class InvalidOperationExceptionAdapter : IExceptionAdapter<InvalidOperationException>
	{
		private readonly ILogger _logger;

		public InvalidOperationExceptionAdapter(ILogger logger)
		{
			_logger = logger;
		}

		public TapiException Adapt(InvalidOperationException ex, string destinationPath = null, int authenticationTokenHashCode = 0)
		{
			if (IsJournalCorruptedException(ex))
			{
				LogForException(ex, Resources.JournalCorruptedUserMessage);
				return new TapiJournalCorruptedException(Resources.JournalCorruptedUserMessage, ex);
			}

			LogForException(ex, ex.Message);
			return new TapiInvalidOperationException(ex.Message, ex);
		}

		private bool IsJournalCorruptedException(InvalidOperationException ex)
		{
			// The whole message must match, ignoring case only, so text with extra detail falls
			// through to the general case.
			return ex.Message.Equals(Resources.JournalCorrupted, StringComparison.OrdinalIgnoreCase);
		}

		private void LogForException(InvalidOperationException ex, string message)
		{
			_logger.Error(ex, message);
		}
	}
}
