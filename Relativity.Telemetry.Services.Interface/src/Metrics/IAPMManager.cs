using System;
using System.Threading.Tasks;
using Relativity.Kepler.Services;
using Relativity.Telemetry.Services.Interface;

namespace Relativity.Telemetry.Services.Metrics
{
	/// <summary>
	/// Exposed as a Kepler web service, so signature changes affect remote clients.
	/// </summary>
	[WebService("APM Manager")]

	[ServiceAudience(Audience.Public)]
	public interface IAPMManager : IDisposable
	{
		/// <summary>
		/// Counter is used to caalculate the # of times something is executed
		/// </summary>
		/// <param name="metric"></param>
		/// <param name="count"></param>
		/// <returns></returns>
		Task LogCountAsync(APMMetric metric, long count);

		/// <summary>
		/// The timer is used to log a single instance of a given operation
		/// </summary>
		/// <param name="metric"></param>
		/// <param name="milliseconds"></param>
		/// <returns></returns>
		Task LogTimerAsync(APMMetric metric, double milliseconds);
	}
}
