using System.Diagnostics;
using System.Threading.Tasks;
using Relativity.Telemetry.Services.Interface;

namespace Relativity.Telemetry.Services.Metrics
{
	/// <summary>
	/// Collects <see cref="Stopwatch"/> metrics for the <see cref="IAPMManager"/>
	/// </summary>
	public class TimedOperation : System.IDisposable
	{
		private Stopwatch _sw;

		private IAPMManager _apmManager;

		private APMMetric _metric;

		/// <summary>
		/// Instantiates and starts a Stopwatch
		/// </summary>
		public TimedOperation(IAPMManager apmManager, APMMetric metric)
		{
			_apmManager = apmManager;
			_metric = metric;

			_sw = new Stopwatch();
			// Timing starts at construction.
			_sw.Start();
		}

		/// <summary>
		/// Stops the measurement interval and logs the metric
		/// </summary>
		public void Dispose()
		{
			// Stopped first so sending time is not counted.
			_sw.Stop();

			// Dispose blocks until the APM call completes, and its exceptions surface from
			// Dispose. Unlike DurationLogger, this awaits directly without Task.Run.
			_apmManager.LogTimerAsync(_metric, _sw.ElapsedMilliseconds)
				.ConfigureAwait(false).GetAwaiter().GetResult();
		}
	}
}
