/*
 * Base for telemetry items. It keeps dimensions in a private dictionary and, at construction,
 * stamps each item with its correlation id under job.id and the service name under service.name. A
 * subclass that adds either key again makes Dictionary.Add throw.
 */
using System;
using System.Collections.Generic;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Interfaces.Telemetry;

namespace Relativity.TransferApi.Core.Telemetry
{
	internal abstract class TelemetryItem : ITelemetryItem
	{
		private readonly Dictionary<string, object> _dimensions = new Dictionary<string, object>();

		protected TelemetryItem(Guid correlationId, DateTime timestamp)
		{
			CorrelationId = correlationId;
			Timestamp = timestamp;

			AddDimension(TelemetryConstants.GARMEVEX_JOB_ID_NAME, CorrelationId);
			AddDimension(TelemetryConstants.GARMEVEX_SERVICE_NAME_NAME, TelemetryConstants.SERVICE_NAME);
		}

		public abstract string Name { get; }

		public virtual string DisplayName => Name;

		public Guid CorrelationId { get; }

		public DateTime Timestamp { get; }

		protected void AddDimension(string key, object value)
		{
			_dimensions.Add(key, value);
		}

		protected void AddDimension(IReadOnlyDictionary<string, object> dictionary)
		{
			_dimensions.Union(dictionary);
		}

		/// <summary>
		/// Exposes the live dictionary, so dimensions added later are visible through it.
		/// </summary>
		public IReadOnlyDictionary<string, object> Dimensions => _dimensions;
	}
}
