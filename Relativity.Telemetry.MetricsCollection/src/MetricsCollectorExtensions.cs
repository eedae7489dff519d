using System;

namespace Relativity.Telemetry.MetricsCollection
{
	public static class MetricsCollectorExtensions
	{
		/// <summary>
		/// Logs the duration time of the method on success or failure. Provide the bucket name and the workspaceID.
		/// </summary>
		/// <param name="collector">IMetricsCollector used for logging the duration</param>
		/// <param name="bucket">Bucket to log duration to. Must only contain letters, numbers, underscore and hyphen.</param>
		/// <param name="workspaceGuid">The workspace in which the duration is measured</param>
		public static DurationLogger LogDuration(this IMetricsCollector collector, string bucket, Guid workspaceGuid)
		{
			return collector.LogDuration(bucket, workspaceGuid, Guid.Empty, string.Empty);
		}
		public static DurationLogger LogDuration(this IMetricsCollector collector, string bucket, Guid workspaceGuid, string workflowID)
		{
			return collector.LogDuration(bucket, workspaceGuid, Guid.Empty, workflowID);
		}
		public static DurationLogger LogDuration(this IMetricsCollector collector, string bucket, Guid workspaceGuid, Guid clientDomainGuid)
		{
			return collector.LogDuration(bucket, workspaceGuid, clientDomainGuid, string.Empty);
		}

		/// <summary>
		/// Logs the duration time of the method on success or failure. Provide the bucket name and the workspaceID.
		/// </summary>
		/// <param name="collector">IMetricsCollector used for logging the duration</param>
		/// <param name="bucket">Bucket to log duration to. Must only contain letters, numbers, underscore and hyphen.</param>
		/// <param name="workspaceGuid">The workspace in which the duration is measured</param>
		/// <param name="clientDomainGuid">The client domain in which the duration is measured</param>
		/// <param name="workflowID">The workflow in which the duration is measured</param>
		public static DurationLogger LogDuration(this IMetricsCollector collector, string bucket, Guid workspaceGuid, Guid clientDomainGuid, string workflowID)
		{
			// The bucket is passed through as given. No character check happens in this file.
			return new DurationLogger(collector, bucket, workspaceGuid, clientDomainGuid, workflowID);
		}

	}
}
