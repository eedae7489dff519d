using System;
using System.Diagnostics;

namespace Relativity.TransferApi.Core.Interfaces.Utility
{
	/// <summary>
	/// Base of the performance counters: works out once whether the counter exists on this
	/// machine (Windows only); a subclass creates <see cref="Counter"/> only when it does.
	/// </summary>
	internal abstract class PerformanceCounterBase : IPerformanceCounter
	{
		private readonly string _categoryName;
		private readonly string _counterName;
		private readonly string _instanceName;

		protected PerformanceCounterBase(ICrossPlatform crossPlatform, string categoryName, string counterName, string instanceName)
		{
			_categoryName = categoryName;
			_counterName = counterName;
			_instanceName = instanceName;
			IsAvailableOnSystem = crossPlatform.IsWindows && CounterExists();
		}

		protected PerformanceCounter Counter { get; set; }

		public string Name => string.IsNullOrEmpty(_instanceName)
			? $@"{_categoryName}\{_counterName}"
			: $@"{_categoryName}\{_counterName}\{_instanceName}";

		public bool IsAvailableOnSystem { get; }

		public bool IsActive
		{
			get
			{
				if (!IsAvailableOnSystem || Counter == null)
				{
					return false;
				}

				try
				{
					return string.IsNullOrEmpty(_instanceName) || PerformanceCounterCategory.InstanceExists(_instanceName, _categoryName);
				}
				catch (Exception)
				{
					return false;
				}
			}
		}

		public float NextValue()
		{
			return Counter?.NextValue() ?? 0f;
		}

		public void Dispose()
		{
			Counter?.Dispose();
		}

		private bool CounterExists()
		{
			try
			{
				return PerformanceCounterCategory.Exists(_categoryName)
					&& PerformanceCounterCategory.CounterExists(_counterName, _categoryName)
					&& (string.IsNullOrEmpty(_instanceName) || PerformanceCounterCategory.InstanceExists(_instanceName, _categoryName));
			}
			catch (Exception)
			{
				// No access to the counters (or none on this system).
				return false;
			}
		}
	}
}
