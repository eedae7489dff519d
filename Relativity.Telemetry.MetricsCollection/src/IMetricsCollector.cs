using System;

namespace Relativity.Telemetry.MetricsCollection
{
	/// <summary>
	/// Records count, gauge, timer and point-in-time metrics per bucket and workspace, with an
	/// optional client domain and workflow, and times operations by id.
	/// </summary>
	public interface IMetricsCollector
	{
		/// <summary>
		/// Each metric kind has four overloads: with neither, one, or both of a client domain guid
		/// and a workflow id.
		/// </summary>
		void LogCount(string bucket, Guid workspaceGuid, long count);
		void LogCount(string bucket, Guid workspaceGuid, string workflowID, long count);
		void LogCount(string bucket, Guid workspaceGuid, Guid clientDomainGuid, long count);
		void LogCount(string bucket, Guid workspaceGuid, Guid clientDomainGuid, string workflowID, long count);

		void LogGauge(string bucket, Guid workspaceGuid, long value);
		void LogGauge(string bucket, Guid workspaceGuid, string workflowID, long value);
		void LogGauge(string bucket, Guid workspaceGuid, Guid clientDomainGuid, long value);
		void LogGauge(string bucket, Guid workspaceGuid, Guid clientDomainGuid, string workflowID, long value);

		void LogPointInTimeString(string bucket, Guid workspaceGuid, string value);
		void LogPointInTimeString(string bucket, Guid workspaceGuid, string workflowID, string value);
		void LogPointInTimeString(string bucket, Guid workspaceGuid, Guid clientDomainGuid, string value);
		void LogPointInTimeString(string bucket, Guid workspaceGuid, Guid clientDomainGuid, string workflowID, string value);

		void LogPointInTimeLong(string bucket, Guid workspaceGuid, long value);
		void LogPointInTimeLong(string bucket, Guid workspaceGuid, string workflowID, long value);
		void LogPointInTimeLong(string bucket, Guid workspaceGuid, Guid clientDomainGuid, long value);
		void LogPointInTimeLong(string bucket, Guid workspaceGuid, Guid clientDomainGuid, string workflowID, long value);

		void LogPointInTimeDouble(string bucket, Guid workspaceGuid, double value);
		void LogPointInTimeDouble(string bucket, Guid workspaceGuid, string workflowID, double value);
		void LogPointInTimeDouble(string bucket, Guid workspaceGuid, Guid clientDomainGuid, double value);
		void LogPointInTimeDouble(string bucket, Guid workspaceGuid, Guid clientDomainGuid, string workflowID, double value);

		void LogTimer(string bucket, Guid workspaceGuid, long milliseconds);
		void LogTimer(string bucket, Guid workspaceGuid, string workflowID, long milliseconds);
		void LogTimer(string bucket, Guid workspaceGuid, Guid clientDomainGuid, long milliseconds);
		/// <summary>
		/// DurationLogger calls this overload. It passes Guid.Empty and an empty string when it was
		/// given no client domain or workflow.
		/// </summary>
		void LogTimer(string bucket, Guid workspaceGuid, Guid clientDomainGuid, string workflowID, long milliseconds);

		/// <summary>
		/// These keep fractions of a millisecond, while the overloads above take whole
		/// milliseconds.
		/// </summary>
		void LogTimer(string bucket, Guid workspaceGuid, double milliseconds);
		void LogTimer(string bucket, Guid workspaceGuid, string workflowID, double milliseconds);
		void LogTimer(string bucket, Guid workspaceGuid, Guid clientDomainGuid, double milliseconds);
		void LogTimer(string bucket, Guid workspaceGuid, Guid clientDomainGuid, string workflowID, double milliseconds);

		/// <summary>
		/// The returned string is the metricID that EndTimer and CancelTimer take.
		/// </summary>
		string StartTimer(string bucket, Guid workspaceGuid, string workflowID);
		string StartTimer(string bucket, Guid workspaceGuid, Guid clientDomainGuid, string workflowID);
		void EndTimer(string metricID);
		void CancelTimer(string metricID);
		string CreateMetricIdentifier(string bucket, string workflowID);
	}
}
