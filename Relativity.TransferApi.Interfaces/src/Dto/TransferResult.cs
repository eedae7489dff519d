/*
 * Immutable summary of a finished transfer, holding totals, empty-directory counts, the final
 * state and an optional failure category. The constructors form a chain: each wider overload first
 * runs the eight-argument one and then fills its extra counters. Any field that a narrower
 * overload omits stays at zero or null. The internal overload also stores requested totals and the
 * most frequent exception for use inside the assembly.
 */
using System;
using Relativity.TransferApi.Interfaces.TransferStates;

namespace Relativity.TransferApi.Interfaces.Dto
{
	public class TransferResult
	{
		/// <summary>
		/// Leaves every property at its default: empty Guid, zero counts, and null State, category
		/// and exception.
		/// </summary>
		internal TransferResult()
		{
		}

		/// <summary>
		/// Base of the constructor chain; it sets only the eight core values and leaves the
		/// empty-directory, requested and failure fields at their defaults.
		/// </summary>
		public TransferResult(Guid correlationId,
			DateTime timestamp,
			TimeSpan elapsed,
			long totalBytes,
			long totalFiles,
			long totalFilesSkipped,
			long totalFilesFailed,
			ITransferState state)
		{
			this.CorrelationId = correlationId;
			this.Timestamp = timestamp;
			this.Elapsed = elapsed;
			this.TotalBytes = totalBytes;
			this.TotalFiles = totalFiles;
			this.TotalFilesSkipped = totalFilesSkipped;
			this.TotalFilesFailed = totalFilesFailed;
			this.State = state;
		}

		/// <summary>
		/// Obsolete overload; TotalEmptyDirectoriesSkipped stays zero because only the two other
		/// empty-directory counters are set here.
		/// </summary>
		[Obsolete("The constructor will be removed")]
		public TransferResult(Guid correlationId,
			DateTime timestamp,
			TimeSpan elapsed,
			long totalBytes,
			long totalFiles,
			long totalFilesSkipped,
			long totalFilesFailed,
			long totalEmptyDirectories,
			long totalEmptyDirectoriesFailed,
			ITransferState state) : this(correlationId, timestamp, elapsed, totalBytes, totalFiles, totalFilesSkipped, totalFilesFailed, state)
		{
			this.TotalEmptyDirectories = totalEmptyDirectories;
			this.TotalEmptyDirectoriesFailed = totalEmptyDirectoriesFailed;
		}

		/// <summary>
		/// Runs the eight-argument constructor before setting the three empty-directory counters,
		/// so eleven values end up set.
		/// </summary>
		public TransferResult(Guid correlationId,
			DateTime timestamp,
			TimeSpan elapsed,
			long totalBytes,
			long totalFiles,
			long totalFilesSkipped,
			long totalFilesFailed,
			long totalEmptyDirectories,
			long totalEmptyDirectoriesFailed,
			long totalEmptyDirectoriesSkipped,
			ITransferState state) : this(correlationId, timestamp, elapsed, totalBytes, totalFiles, totalFilesSkipped, totalFilesFailed, state)
		{
			this.TotalEmptyDirectories = totalEmptyDirectories;
			this.TotalEmptyDirectoriesFailed = totalEmptyDirectoriesFailed;
			this.TotalEmptyDirectoriesSkipped = totalEmptyDirectoriesSkipped;
		}

		/// <summary>
		/// Runs the eleven-argument constructor, then stores requested totals alongside the actual
		/// ones, for example 100 requested files against a TotalFiles of 97, plus the optional
		/// exception and category.
		/// </summary>
		internal TransferResult(
			Guid correlationId,
			DateTime timestamp,
			TimeSpan elapsed,
			long totalBytes,
			long totalFiles,
			long totalFilesSkipped,
			long totalFilesFailed,
			long totalEmptyDirectories,
			long totalEmptyDirectoriesFailed,
			long totalEmptyDirectoriesSkipped,
			long totalRequestedBytes,
			long totalRequestedFiles,
			ITransferState state,
			Exception mostFrequentException = null,
			FailureCategory? failureCategory = null)
			: this(correlationId, timestamp, elapsed, totalBytes, totalFiles, totalFilesSkipped, totalFilesFailed, totalEmptyDirectories, totalEmptyDirectoriesFailed, totalEmptyDirectoriesSkipped, state)
		{
			this.TotalRequestedBytes = totalRequestedBytes;
			this.TotalRequestedFiles = totalRequestedFiles;
			this.FailureCategory = failureCategory;
			this.MostFrequentException = mostFrequentException;
		}

		public Guid CorrelationId { get; }

		public DateTime Timestamp { get; }

		public TimeSpan Elapsed { get; }

		public long TotalBytes { get; }

		public long TotalFiles { get; }

		public long TotalFilesSkipped { get; }

		public long TotalFilesFailed { get; }

		public long TotalEmptyDirectories { get; }

		public long TotalEmptyDirectoriesFailed { get; }

		public long TotalEmptyDirectoriesSkipped { get; }

		public ITransferState State { get; }

		public FailureCategory? FailureCategory { get; }

		internal Exception MostFrequentException { get; }

		internal long TotalRequestedBytes { get; }

		internal long TotalRequestedFiles { get; }
	}
}
