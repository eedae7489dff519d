/*
 * Base for telemetry items that keep their dimensions in a private dictionary and expose it
 * read-only through Dimensions. The constructor stores the correlation id and timestamp and
 * records both as the first dimensions, the timestamp as an ISO 8601 round-trip string; derived
 * classes add their own dimensions and supply Name and DisplayName.
 */
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Interfaces.Telemetry;
using System;
using System.Collections.Generic;

namespace Relativity.TransferApi.Core.Telemetry
{
	[Obsolete(message: "Legacy telemetry uses attribute names non-compliant with GarmeVex schema and shouldn't be used." +
                       "Use class with no 'Legacy' prefix instead. For more information see REL-690695.")]
	internal abstract class LegacyTelemetryItem : ITelemetryItem
	{
		private readonly Dictionary<string, object> _dimensions = new Dictionary<string, object>();

		protected LegacyTelemetryItem(Guid correlationId, DateTime timestamp)
		{
			CorrelationId = correlationId;
			Timestamp = timestamp;

			AddDimension("CorrelationID", CorrelationId);
			AddDimension("UtcTimestamp", NewRelicValueConverter.Convert(Timestamp));
		}

		public Guid CorrelationId { get; }
		public DateTime Timestamp { get; }
		public abstract string DisplayName { get; }
		public abstract string Name { get; }

		/// <summary>
		/// Dictionary.Add throws ArgumentException on a repeated key, so a subclass cannot add
		/// CorrelationID or UtcTimestamp a second time.
		/// </summary>
		protected void AddDimension(string key, object value)
		{
			_dimensions.Add(key, value);
		}

		protected void AddDimension(IReadOnlyDictionary<string, object> dictionary)
		{
			_dimensions.Union(dictionary);
		}

		public IReadOnlyDictionary<string, object> Dimensions => _dimensions;
	}
}
