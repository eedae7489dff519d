/*
 * Wraps a Data Movement TransferContext and exposes its progress reports and its file transferred,
 * failed and skipped events as its own members. It also holds a correlation id and the journal
 * stream. Progress goes through SynchronousProgress to OnProgress, which reports to whatever
 * ProgressHandler is set at that moment, so the handler can be assigned after construction.
 * Dispose releases the journal stream but not the context.
 */
using System;
using System.IO;
using Microsoft.Azure.Storage.DataMovement;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Context;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Core.Utility;

namespace Relativity.TransferApi.Azure.Cloud.Context
{
	internal class TransferContextWrapper : ITransferContextWrapper
	{
		private readonly Stream _journalStream;

		public TransferContextWrapper(TransferContext transferContext, Stream journalStream, Guid correlationId)
		{
			_journalStream = journalStream;
			CorrelationId = correlationId;
			transferContext.ProgressHandler = new SynchronousProgress<TransferStatus>(OnProgress);
			// Each lambda reads the event at raise time, so subscribers added later still receive
			// events, and with none the call is skipped.
			transferContext.FileTransferred += (sender, args) => FileTransferred?.Invoke(sender, args);
			transferContext.FileFailed += (sender, args) => FileFailed?.Invoke(sender, args);
			transferContext.FileSkipped += (sender, args) => FileSkipped?.Invoke(sender, args);
			Context = transferContext;
		}

		public Guid CorrelationId { get; }

		public TransferContext Context { get; }

		public IProgress<TransferStatus> ProgressHandler { get; set; }

		public event EventHandler<TransferEventArgs> FileTransferred;

		public event EventHandler<TransferEventArgs> FileSkipped;

		public event EventHandler<TransferEventArgs> FileFailed;

		public void Dispose()
		{
			// The wrapper owns the journal stream passed in, so callers must not use it after
			// disposal.
			_journalStream.Dispose();
		}

		private void OnProgress(TransferStatus ts)
		{
			ProgressHandler?.Report(ts);
		}
	}
}
