/*
 * Immutable record of one transferred element: correlation id, timestamp, paths, elapsed time,
 * file flag, optional exception and optional write status. ToString renders it as one log line.
 */
using System;

namespace Relativity.TransferApi.Interfaces.Dto
{
	public class TransferElementState
	{
		public Guid CorrelationId { get; }

		public DateTime Timestamp { get; }

		public string Source { get; }

		public string Destination { get; }

		public TimeSpan Elapsed { get; }

		public bool IsFile { get; }

		public Exception Exception { get; }
		public ItemWritingStatus? Status { get; }

		public TransferElementState(Guid correlationId,
			DateTime timestamp,
			string source,
			string destination,
			TimeSpan elapsed,
			bool isFile,
			Exception exception = null, ItemWritingStatus? status = null)
		{
			this.CorrelationId = correlationId;
			this.Timestamp = timestamp;
			this.Source = source;
			this.Destination = destination;
			this.Elapsed = elapsed;
			this.IsFile = isFile;
			this.Exception = exception;
			this.Status = status;
		}

		public override string ToString()
		{
			// Adds the exception message only when one was set, so a successful element prints
			// nothing between "Destination: X." and ", IsFile"; Status is not part of the text.
			string error = Exception != null ? $" Error: {Exception.Message}" : string.Empty;
			return $"[{CorrelationId}/{Timestamp}/{Elapsed}]. Source: {Source}, Destination: {Destination}.{error}, IsFile: {IsFile}";
		}
	}
}
