/*
 * Class form of job details that adds an ETA, a source path and nested transfer and enumeration
 * statistics. Unlike the record, it uses reference equality, and SourceFullPath and both
 * statistics can still be set after construction.
 */
#nullable enable
using System;
using System.Collections.Generic;
using CallaRo.Core.Backend.Requests;

namespace CallaRo.Core.Backend.Responses
{
	internal class GetJobDetailsResultV2
	{
		public OperationStatus TransferStatus { get; init; }
		public Guid TransferJobId { get; init; }
		public OperationStatus Status { get; init; }
		public string? DestinationFullPath { get; init; }
		public string? SourceFullPath { get; set; }
		public TimeSpan? Eta { get; init; }

		public TransferStatistics? TransferStatistics { get; set; }

		public EnumerationStatistics? EnumerationStatistics { get; set; }

		public IDictionary<string, string>? Tags { get; init; }
	}
}
