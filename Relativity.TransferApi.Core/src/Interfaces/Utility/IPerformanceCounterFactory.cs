namespace Relativity.TransferApi.Core.Interfaces.Utility
{
	internal interface IPerformanceCounterFactory
	{
		/// <summary>
		/// A counter of Windows itself (processor, memory, disk).
		/// </summary>
		IPerformanceCounter CreateWindowsSpecific(string categoryName, string counterName, string instanceName);

		/// <summary>
		/// A counter that the .NET Framework runtime publishes (e.g. its networking counters).
		/// </summary>
		IPerformanceCounter CreateNetFrameworkSpecific(string categoryName, string counterName, string instanceName);
	}
}
