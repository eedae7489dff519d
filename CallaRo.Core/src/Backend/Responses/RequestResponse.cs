/*
 * Declares plain data types for transfer results: TransferStatistics holds settable counts of
 * successful, failed and skipped files, bytes and empty directories, and TransferItem describes
 * one transferred path.
 */
using System.Text.Json.Serialization;

namespace CallaRo.Core.Backend.Responses
{
	using System;
	using CallaRo.Core.Backend.DTO;

	#region Supporting types

	internal class TransferStatistics
	{
		public long SuccessfulFiles { get; set; }

		public long FailedFiles { get; set; }

		public long SkippedFiles { get; set; }

		public long SuccessfulBytes { get; set; }

		public long FailedBytes { get; set; }

		public long SkippedBytes { get; set; }

		public long SuccessfulEmptyDirectories { get; set; }

		public long FailedEmptyDirectories { get; set; }

		public long SkippedEmptyDirectories { get; set; }
	}

	internal record TransferItem
	{
		public string Path { get; init; } = string.Empty;

		/// <summary>
		/// Unlike the other members, this is a public field rather than an init-only property, so
		/// it stays writable after construction; it defaults to "File".
		/// </summary>
		public string? Type = "File";

		public DateTime Timestamp { get; init; }

		public JobItemsStatus Status { get; init; }

		/// <summary>
		/// Defaults to an empty string, not null, when no error is supplied.
		/// </summary>
		public string Error { get; init; } = string.Empty;

		public long Size { get; init; }
	}

	#endregion
	#region Responses
	#endregion
}
