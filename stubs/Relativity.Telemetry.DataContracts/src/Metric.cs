// Stand-in for the telemetry data contracts: one metric value with its bucket, workspace, client
// domain and workflow, and the key that sums and averages are kept under.
using System;

namespace Relativity.Services.DataContracts.DTOs.MetricsCollection
{
	public class Metric
	{
		/// <summary>A new metric gets its own ID and is meant for the SUM store.</summary>
		public Metric()
		{
			ID = Guid.NewGuid();
			MetricTarget = MetricTargets.SUM;
		}

		public Metric(DateTimeOffset timestamp, string bucket, Guid workspaceGuid, Guid clientDomainGuid, string workflowID, MetricTypes metricType, object value)
			: this()
		{
			Timestamp = timestamp;
			Bucket = bucket;
			WorkspaceGuid = workspaceGuid;
			ClientDomainGuid = clientDomainGuid;
			WorkflowID = workflowID;
			MetricType = metricType;
			Value = value;
		}

		public Guid ID { get; set; }

		public ulong MetricID { get; set; }

		public string Bucket { get; set; }

		public Guid WorkspaceGuid { get; set; }

		public Guid ClientDomainGuid { get; set; }

		public string WorkflowID { get; set; }

		public MetricTypes MetricType { get; set; }

		public MetricTargets MetricTarget { get; set; }

		public DateTimeOffset Timestamp { get; set; }

		public object Value { get; set; }

		public BucketKey GetBucketKey()
		{
			return new BucketKey(Bucket, WorkspaceGuid, ClientDomainGuid, WorkflowID, MetricTarget);
		}
	}

	/// <summary>
	/// Metrics with equal bucket, workspace, client domain, workflow and target are added up
	/// together.
	/// </summary>
	public sealed class BucketKey : IEquatable<BucketKey>
	{
		public BucketKey(string bucket, Guid workspaceGuid, Guid clientDomainGuid, string workflowID, MetricTargets metricTarget)
		{
			Bucket = bucket;
			WorkspaceGuid = workspaceGuid;
			ClientDomainGuid = clientDomainGuid;
			WorkflowID = workflowID;
			MetricTarget = metricTarget;
		}

		public string Bucket { get; }

		public Guid WorkspaceGuid { get; }

		public Guid ClientDomainGuid { get; }

		public string WorkflowID { get; }

		public MetricTargets MetricTarget { get; }

		public bool Equals(BucketKey other)
		{
			return other != null
				&& Bucket == other.Bucket
				&& WorkspaceGuid == other.WorkspaceGuid
				&& ClientDomainGuid == other.ClientDomainGuid
				&& WorkflowID == other.WorkflowID
				&& MetricTarget == other.MetricTarget;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as BucketKey);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int hash = Bucket?.GetHashCode() ?? 0;
				hash = hash * 31 + WorkspaceGuid.GetHashCode();
				hash = hash * 31 + ClientDomainGuid.GetHashCode();
				hash = hash * 31 + (WorkflowID?.GetHashCode() ?? 0);
				return hash * 31 + (int)MetricTarget;
			}
		}
	}

	/// <summary>
	/// A metric as sent in a list to the metrics service.
	/// </summary>
	public class MetricRef
	{
		public string Bucket { get; set; }

		public Guid WorkspaceGuid { get; set; }

		public Guid ClientDomainGuid { get; set; }

		public string WorkflowID { get; set; }

		public MetricTypes MetricType { get; set; }

		public MetricTargets MetricTarget { get; set; }

		public object Value { get; set; }
	}
}
