/*
 * Immutable record of one transfer progress event, in one of three shapes chosen by the
 * constructor: running statistics with byte and item counts; an item event with source,
 * destination and exception; or a succeeded item that also carries a writing status. Every public
 * constructor funnels into the private one that sets correlation id, timestamp and type, and the
 * fields a shape does not use keep their defaults. Equals and GetHashCode let instances be
 * compared by value and used as dictionary or set keys.
 */
using System;
using Relativity.TransferApi.Core.Utility;
using Relativity.TransferApi.Interfaces.Dto;

namespace Relativity.TransferApi.Core.Interfaces.Dto
{
	internal class TransferProgress
	{
		/// <summary>
		/// Statistics shape: Type is always Statistics, and Source, Destination, Exception and
		/// Status stay null.
		/// </summary>
		public TransferProgress(
			Guid correlationId,
			DateTime timestamp,
			long bytesTransferred,
			long itemsTransferred,
			long itemsFailed,
			long itemsSkipped) : this(correlationId, timestamp, TransferProgressType.Statistics)
		{
			BytesTransferred = bytesTransferred;
			ItemsTransferred = itemsTransferred;
			ItemsFailed = itemsFailed;
			ItemsSkipped = itemsSkipped;
		}

		/// <summary>
		/// Item shape with the caller's type. All counts stay 0 and Status stays null.
		/// </summary>
		public TransferProgress(
			Guid correlationId,
			DateTime timestamp,
			IReadOnlyReference source,
			IReadOnlyReference destination,
			Exception exception,
			TransferProgressType type) : this(correlationId, timestamp, type)
		{
			Source = source;
			Destination = destination;
			Exception = exception;
			Type = type;
		}

		/// <summary>
		/// Succeeded-item shape: delegates with a null exception and type ItemSucceeded, then adds
		/// the status, which may itself be null.
		/// </summary>
		public TransferProgress(
			Guid correlationId,
			DateTime timestamp,
			IReadOnlyReference source,
			IReadOnlyReference destination,
			ItemWritingStatus? status) : this(correlationId, timestamp, source, destination, null, TransferProgressType.ItemSucceeded)
		{
			Status = status;
		}

		private TransferProgress(Guid correlationId, DateTime timestamp, TransferProgressType type)
		{
			CorrelationId = correlationId;
			Timestamp = timestamp;
			Type = type;
		}

		public TransferProgressType Type { get; }

		public Guid CorrelationId { get; }

		public DateTime Timestamp { get; }

		public long BytesTransferred { get; }

		public long ItemsTransferred { get; }

		public long ItemsFailed { get; }

		public long ItemsSkipped { get; }

		public ItemWritingStatus? Status { get; }

		public IReadOnlyReference Source { get; }

		public IReadOnlyReference Destination { get; }

		public Exception Exception { get; }

		/// <summary>
		/// A marker carrying only the id, the timestamp and the TransferRestarted type. All counts
		/// are 0 and all references are null.
		/// </summary>
		public static TransferProgress CreateTransferRestartedMarker(Guid correlationId, DateTime timestamp) =>
			new TransferProgress(correlationId, timestamp, TransferProgressType.TransferRestarted);

		/// <summary>
		/// Zero-count statistics stamped with the current UTC time from the shared time provider,
		/// so two calls made at different moments are not Equal.
		/// </summary>
		public static TransferProgress CreateEmpty(Guid correlationId) =>
			new TransferProgress(correlationId, TapiTimeProvider.Instance.UtcNow, 0, 0, 0, 0);

		/// <summary>
		/// Equality is decided by comparing every field, so two distinct progress values whose
		/// hashes collide still compare as different.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			var transferProgress = obj as TransferProgress;

			return transferProgress != null
				&& Type == transferProgress.Type
				&& CorrelationId == transferProgress.CorrelationId
				&& Timestamp == transferProgress.Timestamp
				&& BytesTransferred == transferProgress.BytesTransferred
				&& ItemsTransferred == transferProgress.ItemsTransferred
				&& ItemsFailed == transferProgress.ItemsFailed
				&& ItemsSkipped == transferProgress.ItemsSkipped
				&& Status == transferProgress.Status
				&& object.Equals(Source, transferProgress.Source)
				&& object.Equals(Destination, transferProgress.Destination)
				&& object.Equals(Exception, transferProgress.Exception);
		}

		public override int GetHashCode()
		{
			// Each step multiplies by the prime 397 before the XOR so that field order affects the
			// result; unchecked lets the products wrap instead of throwing.
			unchecked
			{
				var hashCode = (int)Type;
				hashCode = (hashCode * 397) ^ CorrelationId.GetHashCode();
				// Whole seconds since 1970, cast to int, so timestamps within the same second, for
				// example 10:00:00.2 and 10:00:00.9, hash alike even though Equals tells them
				// apart.
				hashCode = (hashCode * 397) ^ (int)(Timestamp - new DateTime(1970, 1, 1)).TotalSeconds;
				hashCode = (hashCode * 397) ^ BytesTransferred.GetHashCode();
				hashCode = (hashCode * 397) ^ ItemsTransferred.GetHashCode();
				hashCode = (hashCode * 397) ^ ItemsFailed.GetHashCode();
				hashCode = (hashCode * 397) ^ ItemsSkipped.GetHashCode();
				// Status does not take part in the hash, so entries differing only by Status
				// hash alike.
				hashCode = (hashCode * 397) ^ (Source != null ? Source.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (Destination != null ? Destination.GetHashCode() : 0);
				// Null references contribute 0, matching object.Equals in Equals, which treats two
				// nulls as equal.
				hashCode = (hashCode * 397) ^ (Exception != null ? Exception.GetHashCode() : 0);
				return hashCode;
			}
		}
	}
}
