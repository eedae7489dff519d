/*
 * Defines a public Kepler web service for sending lists of metrics to be stored and for fetching
 * the client configuration.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Relativity.Kepler.Services;
using Relativity.Services.DataContracts.DTOs.MetricsCollection;

namespace Relativity.Telemetry.MetricsCollection
{
	/// <summary>
	/// These attributes expose the interface through Kepler as a public service named Metrics
	/// Collection Manager.
	/// </summary>
	[WebService("Metrics Collection Manager")]
	[ServiceAudience(Audience.Public)]
	public interface IMetricsCollectionManager : IDisposable
	{
		/// <summary>
		/// Log new metrics to the metrics DB
		/// </summary>
		Task LogMetricsAsync(List<Metric> metrics);

		Task<ClientConfiguration> GetClientConfigurationAsync();
	}
}
