/*
 * Carries the inputs of one transfer: a correlation id, one or more source nodes, a destination
 * node and the options, none of which can change after construction.
 */
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Interfaces;
using System;
using System.Collections.Generic;

namespace Relativity.TransferApi.Core.Transfers
{
	internal class TransferRequest
	{
		/// <summary>
		/// Leaves every property at its default.
		/// </summary>
		internal TransferRequest()
		{
		}

		public TransferRequest(
			Guid correlationId,
			IEnumerable<INode> source,
			INode destination,
			TransferOptions configuration)
		{
			CorrelationId = correlationId;
			Source = source;
			Destination = destination;
			Configuration = configuration;
		}

		/// <summary>
		/// Wraps the single source node in a one-element array, so both constructors store Source
		/// the same way.
		/// </summary>
		public TransferRequest(
			Guid correlationId,
			INode source,
			INode destination,
			TransferOptions configuration)
			: this(correlationId, new[] { source }, destination, configuration)
		{
		}

		public Guid CorrelationId { get; }

		public TransferOptions Configuration { get; }

		public IEnumerable<INode> Source { get; }

		public INode Destination { get; }
	}
}
