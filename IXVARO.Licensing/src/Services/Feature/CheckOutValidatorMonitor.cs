/*
 * Periodically asks an RMS check-out validator whether licenses on a server are still valid, and
 * on a failed check disposes the timer and notifies the connection-lost callback. Start stores the
 * validator and server, reads the interval from ICheckOutValidatorInterval, then starts a
 * System.Threading.Timer whose first delay and period both equal that interval; Stop disposes it.
 */
using System;
using System.Diagnostics;
using System.Threading;
using IXVARO.Licensing.Sentinel.Rms.Licenses;

namespace IXVARO.Licensing.Services.Feature
{
	internal class CheckOutValidatorMonitor : ICheckOutValidatorMonitor
	{
		private readonly ICheckOutValidatorInterval CheckOutValidatorInterval;
		private readonly IConnectionLostCallback ConnectionLostCallback;

		private IRmsCheckOutValidator checkOutValidator;
		private TimeSpan interval;
		private string licenseServer;
		private Stopwatch stopWatch;
		private Timer timer;

		public CheckOutValidatorMonitor(ICheckOutValidatorInterval checkOutValidatorInterval, IConnectionLostCallback connectionLostCallback)
		{
			CheckOutValidatorInterval = checkOutValidatorInterval;
			ConnectionLostCallback = connectionLostCallback;
		}

		public void Start(string server, IRmsCheckOutValidator validator)
		{
			checkOutValidator = validator;
			licenseServer = server;
			stopWatch = Stopwatch.StartNew();
			interval = CheckOutValidatorInterval.GetValidationInterval();

			StartNewTimer();
		}

		public void Stop()
		{
			ResetTimer();
		}

		protected virtual void OnConnectionLost()
		{
			// The timer is disposed before notifying, so periodic checks stop after a loss until
			// Start is called again.
			ResetTimer();
			ConnectionLostCallback.OnConnectionLost();
		}

		private void ResetTimer()
		{
			timer?.Dispose();
		}

		private void StartNewTimer()
		{
			// Any earlier timer is disposed first, so calling Start again keeps a single running
			// timer.
			ResetTimer();
			timer = new Timer(TimerCallback, null, interval, interval);
		}

		private void TimerCallback(object state)
		{
			// Runs on a thread-pool thread and needs the validator and server set by Start.
			if (checkOutValidator.AreLicensesValid(licenseServer)) {
				return;
			}

			OnConnectionLost();
		}
	}
}
