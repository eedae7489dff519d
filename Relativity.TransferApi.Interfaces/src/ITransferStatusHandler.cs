namespace Relativity.TransferApi.Interfaces
{
	using System;
	using Relativity.TransferApi.Interfaces.Dto;

	/// <summary>
	/// Represents an interface of the handler used to process notifications about transfer status.
	/// </summary>
	public interface ITransferStatusHandler
    {
        /// <summary>
        /// Provides notifications reporting statistics associated with a data transfer operation.
        /// </summary>
        IProgress<TransferStatistics> StatisticsReporter { get; }

        /// <summary>
        /// Provides notifications reporting when a failure occurred while transferring the data represented by a data source.
        /// </summary>
        IProgress<TransferElementState> FailedElementReporter { get; }

        /// <summary>
        /// Provides notifications reporting when a transfer operation was skipped while transferring the data represented by a data source.
        /// </summary>
        IProgress<TransferElementState> SkippedElementReporter { get; }

        /// <summary>
        /// Provides notifications reporting when a transfer operation succeeded transferring the data represented by a data source.
        /// </summary>
        IProgress<TransferElementState> TransferredElementReporter { get; }
	}
}
