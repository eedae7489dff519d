/*
 * Record of a job's progress, two statuses, destination path and optional tags. If unset, the enum
 * properties and the Guid hold their zero values.
 */
#nullable enable
using System;
using System.Collections.Generic;
using CallaRo.Core.Backend.Requests;

namespace CallaRo.Core.Backend.Responses
{
	internal record GetJobDetailsResult
	{
		public double? TransferProgress { get; init; }

		public OperationStatus TransferStatus { get; init; }
		public Guid TransferJobId { get; init; }
		public OperationStatus Status { get; init; }
		public string? DestinationFullPath { get; init; }

		public IDictionary<string, string>? Tags { get; init; }
	}
}
