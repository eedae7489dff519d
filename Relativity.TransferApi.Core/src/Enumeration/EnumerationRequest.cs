/*
 * Immutable description of what to enumerate: the source nodes, recursion, exclusion policy,
 * direction, retry policy and a correlation id.
 */
using System;
using System.Collections.Generic;

using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Policies;

namespace Relativity.TransferApi.Core.Enumeration
{
	internal class EnumerationRequest
	{
		public EnumerationRequest(
			Guid correlationId,
			IEnumerable<INode> source,
			bool recursive,
			IFileExclusionPolicy exclusionPolicy,
			TransferDirection direction,
			RetryPolicyDefinition retryPolicy)
		{
			CorrelationId = correlationId;
			Source = source;
			Recursive = recursive;
			ExclusionPolicy = exclusionPolicy;
			Direction = direction;
			RetryPolicy = retryPolicy;
		}

		/// <summary>
		/// Takes recursion, exclusion policy and retry policy from the transfer options. A null
		/// transferOptions throws NullReferenceException before the main constructor runs.
		/// </summary>
		public EnumerationRequest(
			Guid correlationId,
			IEnumerable<INode> source,
			TransferDirection direction,
			TransferOptions transferOptions)
			: this(correlationId, source, transferOptions.Recursive, transferOptions.ExclusionPolicy, direction, transferOptions.RetryPolicy)
		{
		}

		public Guid CorrelationId { get; }

		public IEnumerable<INode> Source { get; }

		public bool Recursive { get; }

		/// <summary>
		/// May be null, in which case EnumerationBuilder adds no exclusion layer.
		/// </summary>
		public IFileExclusionPolicy ExclusionPolicy { get; }

		public TransferDirection Direction { get; }

		public RetryPolicyDefinition RetryPolicy { get; }
	}
}
