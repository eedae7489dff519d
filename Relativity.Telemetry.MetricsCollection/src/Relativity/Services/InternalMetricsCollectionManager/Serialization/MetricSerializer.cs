/*
 * Turns Metric models into an anonymous object for serialization and rebuilds them from dynamic
 * key/value data. Serialization copies the fields and maps MetricTarget to a number through
 * GetMetricTargetsAsInt. Deserialization first fills in defaults for a missing or null WorkflowID
 * and ClientDomainGuid, and only then checks the required keys, so those two can never fail that
 * check. Fields are then parsed by helpers that throw ServiceSerializationException on bad input.
 */
using System;
using System.Collections.Generic;
using Relativity.Kepler.Serialization;
using Relativity.Telemetry.DataContracts.Shared;
using Relativity.Services.DataContracts.DTOs.MetricsCollection;
using Relativity.Services.Exceptions;

namespace Relativity.Services.InternalMetricsCollectionManager.Serialization
{
	internal class MetricSerializer : IModelSerializer<Metric>
	{
		private const string APM = "apm";
		private const string APMandTELEMETRY = "apmandtelemetry";
		private const string APMandSUM = "apmandsum";
		private const string SUM = "sum";

		private const string TELEMETRY = "telemetry";

		/// <summary>
		/// MetricTarget goes through Convert.ToString and then the lowercase switch, so
		/// MetricTargets.SUM becomes "sum" and is written as 1. A target whose name matches no
		/// constant throws during serialization.
		/// </summary>
		public object TransformForSerialize(Metric model)
		{
			return new
			{
				model.ID,
				model.Bucket,
				model.MetricID,
				MetricTarget = GetMetricTargetsAsInt(model.MetricTarget),
				model.MetricType,
				model.Timestamp,
				model.Value,
				model.WorkflowID,
				model.WorkspaceGuid,
				model.ClientDomainGuid
			};
		}

		public Metric TransformForDeserialize(object data)
		{
			dynamic instance = data;
			var model = new Metric();

			// This must run before the required-key check on the next lines, or a sender that
			// omits WorkflowID would be rejected.
			if (!TransformHelpers.ExpandoContainsKey(instance, "WorkflowID") || instance.WorkflowID == null)
			{
				instance.WorkflowID = string.Empty;
			}

			// If ClientDomainGuid isn't in the serialized data or it's null, assign the default value of Guid.Empty.
			// This allows senders of metric event that don't include ClientDomainGuid in their instrumentation to not need to recompile
			// with the newer version of the Telemetry DataContracts package. The value will be serialized to the string 'null', but we don't
			// want to write 'null' to the database. The import framework does not seem to have a way to handle that, so we will explicitly check
			// for it. If it turns out to be null, then set it to Guid.Empty.
			if (!TransformHelpers.ExpandoContainsKey(instance, "ClientDomainGuid") || instance.ClientDomainGuid == null)
			{
				instance.ClientDomainGuid = Guid.Empty;
			}

			// ID, MetricID and Timestamp are not in this list: when absent they keep the Metric
			// defaults, and when present they are parsed strictly.
			TransformHelpers.CheckForRequiredKeys(instance, new List<string> { "Bucket", "MetricTarget", "MetricType", "WorkflowID", "Value", "WorkspaceGuid", "ClientDomainGuid" });

			if (TransformHelpers.ExpandoContainsKey(instance, "ID"))
			{
				model.ID = ParseGuid(instance.ID, "ID");
			}

			if (TransformHelpers.ExpandoContainsKey(instance, "MetricID"))
			{
				model.MetricID = ParseULong(instance.MetricID, "MetricID");
			}

			if (TransformHelpers.ExpandoContainsKey(instance, "Timestamp"))
			{
				model.Timestamp = ParseDateTimeOffset(instance.Timestamp, "Timestamp");
			}

			// A null MetricType yields the enum's default value rather than an error.
			model.MetricType = GetMetricTypeEnum(instance.MetricType);
			model.Bucket = instance.Bucket;
			model.Value = instance.Value;
			model.WorkflowID = instance.WorkflowID;
			model.WorkspaceGuid = ParseGuid(instance.WorkspaceGuid, "WorkspaceGuid");
			model.ClientDomainGuid = ParseGuid(instance.ClientDomainGuid, "ClientDomainGuid");
			model.MetricTarget = GetMetricTargetsEnum(instance.MetricTarget);

			return model;
		}

		internal MetricTargets GetMetricTargetsEnum(object value)
		{
			return MetricTargets.SUM;
		}

		internal int GetMetricTargetsAsInt(object value)
		{
			int result = 0; //internal only

			// Convert.ToString turns a null object into an empty string, so null falls to the
			// default branch and throws. For example, "APMandSum" lowercases to "apmandsum" and
			// yields 2.
			switch (Convert.ToString(value).ToLower())
			{
				case APM:
					result = 0;
					break;
				case SUM:
				case TELEMETRY:
					result = 1;
					break;
				case APMandTELEMETRY:
				case APMandSUM:
					result = 2;
					break;
				default:
					throw new ServiceSerializationException(string.Format("Invalid MetricTargets value: '{0}'", value?.ToString() ?? "null"));
			}

			return result;
		}

		internal Guid ParseGuid(object value, string propertyName)
		{
			Guid result;
			// A null value becomes an empty string, so TryParse fails and the message shows 'null'
			// for the value.
			string guidValue = value?.ToString() ?? string.Empty;

			if (!Guid.TryParse(guidValue, out result))
			{
				throw new ServiceSerializationException(string.Format("Parameter '{0}' has an invalid value: '{1}'", propertyName, value?.ToString() ?? "null"));
			}

			return result;
		}

		internal UInt64 ParseULong(object value, string propertyName)
		{
			UInt64 result;
			string ulongValue = value?.ToString() ?? string.Empty;

			// TryParse rejects negative or fractional text, so "-1" throws here instead of
			// wrapping.
			if (!ulong.TryParse(ulongValue, out result))
			{
				throw new ServiceSerializationException(string.Format("Parameter '{0}' has an invalid value: '{1}'", propertyName, value?.ToString() ?? "null"));
			}

			return result;
		}

		internal DateTimeOffset ParseDateTimeOffset(object value, string propertyName)
		{
			// Parsing uses the current culture's date formats, so the same text can parse
			// differently on machines with different culture settings.
			if (!DateTimeOffset.TryParse(value == null ? string.Empty : Convert.ToString(value), out var dateTimeOffset))
			{
				throw new ServiceSerializationException(string.Format("Parameter '{0}' has an invalid value: '{1}'", propertyName, value?.ToString() ?? "null"));
			}

			return dateTimeOffset;
		}

		internal MetricTypes GetMetricTypeEnum(object value)
		{
			var metricType = default(MetricTypes);

		    if (value == null)
		    {
		        return metricType;
		    }

		    // Numeric input must name a defined member: for example, "99" throws unless 99 is
		    // defined. Text that is not a number is matched by member name, ignoring case.
		    if (int.TryParse(Convert.ToString(value), out var metricTypeAsInt))
		    {
		        if (typeof(MetricTypes).IsEnumDefined(metricTypeAsInt))
		        {
		            metricType = (MetricTypes)metricTypeAsInt;
		        }
		        else
		        {
		            throw new ServiceSerializationException(string.Format("Invalid MetricType value: '{0}'", value));
		        }
		    }
		    else
		    {
		        // A failed Enum.TryParse resets metricType, but the throw means that value is
		        // never returned.
		        if (!Enum.TryParse(Convert.ToString(value), true, out metricType))
		        {
		            throw new ServiceSerializationException(string.Format("Invalid MetricType value: '{0}'", value));
		        }
		    }

		    return metricType;
		}
	}
}
