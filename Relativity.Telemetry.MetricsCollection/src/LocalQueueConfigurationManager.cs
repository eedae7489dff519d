/*
 * Holds the metrics client configuration, starting from fixed defaults and refreshing it from
 * IMetricsCollectionManager. Start can run one update synchronously, then launches a background
 * loop that waits the configured interval and updates while enabled. Stop only disables updating,
 * and Dispose cancels the loop. Each update checks the returned values against the previous ones
 * and reuses regulator match lists when the patterns are unchanged. It then swaps the cached
 * object and raises FlushTimeoutChanged when the flush timeout differs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Relativity.Logging;
using Relativity.Services.DataContracts.DTOs.MetricsCollection;

namespace Relativity.Telemetry.MetricsCollection
{
	public class LocalQueueConfigurationManager : IDisposable
	{
		private static readonly string _METHOD_NAME = "MethodName";
		private static readonly string _UPDATE_CONFIGURATION = "UpdateConfigurationAsync";
		private static readonly string _UPDATE_CONFIGURATION_SERVICE_FAILURE = "MetricsCollector GetClientConfiguration Service failed to get new configuration from the IMetricsCollectionManager service. Using old or default configuration until a retry is made.";

		/// <summary>
		/// One static instance shared by every manager, and each new manager caches a reference to
		/// it.
		/// </summary>
		internal static readonly ClientConfiguration DefaultClientConfiguration = new ClientConfiguration()
		{
			BatchSize = 500,
			ClientConfigUpdateInterval = 300,
			FlushTimeout = 5,
			APMRegulator = new MetricsRegulator(new List<string>() { "*" }),
			SUMRegulator = new MetricsRegulator(new List<string>() { "*" }),
			StatsDHostAddress = "127.0.0.1",
			StatsDPort = 8125
		};
		
		private ILog _logger = Log.Logger.ForContext<LocalQueueConfigurationManager>();

		private ILog _updateLogger;

		private Task _configurationTask;

		private bool _doUpdateConfiguration;

		private readonly IMetricsCollectionManager _manager;

		private ClientConfiguration _cachedConfiguration;

		private readonly CounterObserver _counterObserver;

		public event EventHandler FlushTimeoutChanged;

		public int FlushTimeout => this._cachedConfiguration.FlushTimeout;
		public MetricsRegulator SUMRegulator => this._cachedConfiguration.SUMRegulator;
		public MetricsRegulator APMRegulator => this._cachedConfiguration.APMRegulator;
		public int BatchSize => this._cachedConfiguration.BatchSize;
		public string StatsDHostAddress => this._cachedConfiguration.StatsDHostAddress;
		public int StatsDPort => this._cachedConfiguration.StatsDPort;
		public int ClientConfigUpdateInterval => this._cachedConfiguration.ClientConfigUpdateInterval;

		public LocalQueueConfigurationManager(IMetricsCollectionManager manager) : this(manager, TimeSpan.FromSeconds(DefaultClientConfiguration.ClientConfigUpdateInterval))
		{
		}

		private CancellationTokenSource _cancelTokenSource = new CancellationTokenSource();
		public LocalQueueConfigurationManager( IMetricsCollectionManager manager, TimeSpan configUpdateInterval)
		{
			_logger.LogDebug("Starting LocalQueueConfigurationManager");
			_updateLogger = _logger.ForContext(_METHOD_NAME, _UPDATE_CONFIGURATION, false);
			_manager = manager;
			_counterObserver = new CounterObserver();
			// _cachedConfiguration refers to the same object as DefaultClientConfiguration. The
			// interval written on the next line is therefore also seen through
			// DefaultClientConfiguration.
			_cachedConfiguration = DefaultClientConfiguration;
			_cachedConfiguration.ClientConfigUpdateInterval = (int)configUpdateInterval.TotalSeconds;
		}

		public void Start()
		{
			Start(true);
		}

		public void Start(bool doImmediately)
		{
			if (doImmediately)
			{
				// Blocks the caller until the first update finishes, so the properties reflect the
				// service values on return, or the defaults if the call failed.
				Task.Run(async () => await this.UpdateConfigurationAsync()).ConfigureAwait(false).GetAwaiter().GetResult();
			}

			this._doUpdateConfiguration = true;
			this.SetConfigurationTask();
		}

		private void SetConfigurationTask()
		{
			// Only one loop is ever created. Calling Start again after Stop just re-enables
			// updates in the existing loop.
			if (this._configurationTask != null)
			{
				return;
			}

			_configurationTask = Task.Run(async () =>
			{
				while (true)
				{
					_cancelTokenSource.Token.ThrowIfCancellationRequested();

					// The interval is read on each pass, so a changed ClientConfigUpdateInterval
					// takes effect on the next wait. Cancellation throws here, outside the try,
					// which ends the loop.
					await  Task.Delay(TimeSpan.FromSeconds(_cachedConfiguration.ClientConfigUpdateInterval),
						_cancelTokenSource.Token);

					try
					{
						if (_doUpdateConfiguration)
						{
							await this.UpdateConfigurationAsync();
						}
					}
					catch
					{
						// Gotta Catch em all since this is firing the config update thread, ignore exceptions and retry after the delay expires
					}
				}

			}, _cancelTokenSource.Token);
		}

		public void Stop()
		{
			// The loop keeps waking at each interval but skips the update. Only Dispose ends it.
			_doUpdateConfiguration = false;
		}

		internal async Task UpdateConfigurationAsync()
		{
			// When TryIncrement fails the method returns without touching the configuration. The
			// finally below pairs a Decrement with each successful increment.
			if (!_counterObserver.TryIncrement())
			{
				_updateLogger.LogDebug("Configuration already updating, short circuiting out");
				return;
			}

			try
			{
				_updateLogger.LogDebug("Updating Configuration");
				var keplerCallFailed = false;
				ClientConfiguration newConfiguration;
				try
				{
					_updateLogger.LogDebug("Calling GetClientConfigurationAsync of Kepler service IMetricsCollectionManager");

					newConfiguration = await _manager.GetClientConfigurationAsync();
				}
				catch (Exception ex)
				{
					keplerCallFailed = true;

					// On a failed service call the cached configuration stays in effect until the
					// next attempt.
					newConfiguration = _cachedConfiguration;

					_updateLogger.LogWarning(ex, _UPDATE_CONFIGURATION_SERVICE_FAILURE);
				}

				if (!keplerCallFailed)
				{
					var oldConfiguration = _cachedConfiguration;

					newConfiguration.APMRegulator = newConfiguration.APMRegulator ?? new MetricsRegulator();
					newConfiguration.SUMRegulator = newConfiguration.SUMRegulator ?? new MetricsRegulator();

					// The match lists are copied only when both lists have the same length and
					// every new pattern appears in the old list. For example, new {a,b} against
					// old {b,a} copies them, but {a,c} against {a,b} does not.
					if (newConfiguration.SUMRegulator.Patterns.Count == oldConfiguration.SUMRegulator.Patterns.Count)
					{
						if (newConfiguration.SUMRegulator.Patterns.All(x => oldConfiguration.SUMRegulator.Patterns.Contains(x)))
						{
							_updateLogger.LogDebug("Copying cached Required/Billing SUM Whitelist");
							newConfiguration.SUMRegulator.MatchedAlwaysWhiteList = oldConfiguration.SUMRegulator.MatchedAlwaysWhiteList;
							newConfiguration.SUMRegulator.MatchedWhiteList = oldConfiguration.SUMRegulator.MatchedWhiteList;
							newConfiguration.SUMRegulator.MatchedNotAlwaysWhitelistAndNotWhitelist = oldConfiguration.SUMRegulator.MatchedNotAlwaysWhitelistAndNotWhitelist;
						}
					}

					if (newConfiguration.APMRegulator.Patterns.Count == oldConfiguration.APMRegulator.Patterns.Count)
					{
						if (newConfiguration.APMRegulator.Patterns.All(x => oldConfiguration.APMRegulator.Patterns.Contains(x)))
						{
							_updateLogger.LogDebug("Copying cached Required/Billing APM Whitelist");
							newConfiguration.APMRegulator.MatchedAlwaysWhiteList = oldConfiguration.APMRegulator.MatchedAlwaysWhiteList;
							newConfiguration.APMRegulator.MatchedWhiteList = oldConfiguration.APMRegulator.MatchedWhiteList;
							newConfiguration.APMRegulator.MatchedNotAlwaysWhitelistAndNotWhitelist = oldConfiguration.APMRegulator.MatchedNotAlwaysWhitelistAndNotWhitelist;
						}
					}

					// A zero or negative interval from the service is replaced by the previous
					// value. For example, 0 with a previous 300 keeps 300.
					if (newConfiguration.ClientConfigUpdateInterval <= 0)
					{
						_updateLogger.LogDebug("New ClientConfigUpdateInterval was 0, reverting to previous setting of {ClientConfigUpdateInterval}", oldConfiguration.ClientConfigUpdateInterval);
						newConfiguration.ClientConfigUpdateInterval = oldConfiguration.ClientConfigUpdateInterval;
					}

					if (newConfiguration.FlushTimeout <= 0)
					{
						_updateLogger.LogDebug("New FlushTimeout was 0, reverting to previous setting of {FlushTimeout}", oldConfiguration.FlushTimeout);
						newConfiguration.FlushTimeout = oldConfiguration.FlushTimeout;
					}
					// A null host address is stored as string.Empty.
					newConfiguration.StatsDHostAddress = newConfiguration.StatsDHostAddress ?? string.Empty;
					// The whole object is replaced by one reference assignment, so the getters
					// read either the old configuration or the new one.
					_cachedConfiguration = newConfiguration;

					// The event fires only on a real change, such as 5 becoming 10, and it fires
					// after the new configuration is already cached.
					if (oldConfiguration.FlushTimeout != newConfiguration.FlushTimeout)
					{
						OnFlushTimeoutChanged();
					}
				}
				else
				{
					// Reached only when the service call failed, in which case the cached
					// configuration is left as it was.
					_updateLogger.LogDebug("Skipped updating configuration as another process is handling it.");
				}
			}
			finally
			{
				this._counterObserver.Decrement();
			}
		}

		protected virtual void OnFlushTimeoutChanged()
		{
			this._logger.LogDebug("Flush timeout changed");
			this.FlushTimeoutChanged?.Invoke(this, new EventArgs());
		}

		protected void Dispose(bool disposing)
		{
			this._logger.LogDebug("Disposing {disposing}", disposing);
			// The loop is cancelled first so it starts no new update. The counter observer is then
			// closed and waited on before it is disposed.
			if (disposing)
			{
				_cancelTokenSource.Cancel();
				_counterObserver.Close();
                _counterObserver.WaitUntilEmpty();
				_counterObserver.Dispose();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
		}
	}
}
