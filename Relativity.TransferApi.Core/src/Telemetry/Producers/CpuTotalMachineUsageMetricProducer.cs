/*
 * Measures machine-wide CPU usage by reading the _Total and Idle instances of the Process
 * processor-time counter and reporting their difference per core. The _Total counter is handed to
 * the base class, while this class creates and disposes the Idle one.
 */
using System;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Telemetry.Metrics.Machine;
using Relativity.TransferApi.Interfaces.Telemetry;
using Serilog;

namespace Relativity.TransferApi.Core.Telemetry.Producers
{
	/// <summary>
	/// Generates a new sample that measures overall machine CPU usage. It's useful to see how much CPU is being used
	/// inside the machine, and is an indicator for poor performance.
	/// </summary>
	internal sealed class CpuTotalMachineUsageMetricProducer : PerformanceCounterMetricProducer
	{
		private const string _CATEGORY_NAME = "Process";
		private const string _COUNTER_NAME = "% Processor Time";
		private const string _TOTAL_INSTANCE_NAME = "_Total";
		private const string _IDLE_INSTANCE_NAME = "Idle";

		private readonly IPerformanceCounter _idleCounter;

		internal CpuTotalMachineUsageMetricProducer(
			ITimeProvider timeProvider,
			IPerformanceCounterFactory performanceCounterFactory,
			Guid correlationId,
			TimeSpan metricRetrievalFrequency,
			ILogger logger) : base(
			timeProvider,
			performanceCounterFactory.CreateWindowsSpecific(_CATEGORY_NAME, _COUNTER_NAME, _TOTAL_INSTANCE_NAME),
			correlationId,
			_TOTAL_INSTANCE_NAME,
			metricRetrievalFrequency,
			logger)
		{
			_idleCounter = performanceCounterFactory
				.CreateWindowsSpecific(_CATEGORY_NAME, _COUNTER_NAME, _IDLE_INSTANCE_NAME);
		}

		protected override ITelemetryMetric CreateMetric()
		{
			var usage = CalculateTotalUsage();
			return new CpuTotalMachineUsageMetric(CorrelationId, TimeProvider.UtcNow, usage);
		}

		/// <summary>
		/// The _Total instance includes the Idle process, so idle time is subtracted before
		/// dividing by the core count: on 8 cores, _Total 800 and Idle 600 give 25.00.
		/// </summary>
		private float CalculateTotalUsage()
		{
			var idleCounterVal = _idleCounter.NextValue();
			var counterValue = Counter.NextValue();
			return (float) Math.Round((counterValue - idleCounterVal) / Environment.ProcessorCount, 2);
		}

		#region Disposable

		private bool _disposed = false;

		/// <summary>
		/// Repeat calls return early, so the Idle counter is disposed and base.Dispose runs only
		/// once.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}

			if (disposing)
			{
				_idleCounter?.Dispose();
			}

			_disposed = true;

			base.Dispose(disposing);
		}

		#endregion Disposable
	}
}
