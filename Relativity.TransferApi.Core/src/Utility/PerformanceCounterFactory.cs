using Relativity.TransferApi.Core.Interfaces.Utility;

namespace Relativity.TransferApi.Core.Utility
{
	/// <summary>
	/// Creates read-only counters; on a system without them (not Windows, or the category is
	/// missing) the counters report themselves unavailable.
	/// </summary>
	internal class PerformanceCounterFactory : IPerformanceCounterFactory
	{
		private readonly ICrossPlatform _crossPlatform;

		public PerformanceCounterFactory(ICrossPlatform crossPlatform)
		{
			_crossPlatform = crossPlatform;
		}

		public IPerformanceCounter CreateWindowsSpecific(string categoryName, string counterName, string instanceName)
		{
			return new WindowsPerformanceCounter(_crossPlatform, categoryName, counterName, instanceName, isReadOnly: true);
		}

		public IPerformanceCounter CreateNetFrameworkSpecific(string categoryName, string counterName, string instanceName)
		{
			return new WindowsPerformanceCounter(_crossPlatform, categoryName, counterName, instanceName, isReadOnly: true);
		}
	}
}
