/*
 * Declares a disposable web service, marked for a public audience, with one asynchronous call that
 * returns the APM configuration.
 */
using System;
using System.Threading.Tasks;
using Relativity.Kepler.Services;
using Relativity.Telemetry.DataContracts.Shared;

namespace Relativity.Telemetry.Services.Metrics
{
	[WebService("Metrics Configuration Manager")]

	[ServiceAudience(Audience.Public)]
	public interface IMetricsConfigurationManager : IDisposable
	{
		Task<APMConfiguration> GetAPMConfigurationAsync();
	}
}
