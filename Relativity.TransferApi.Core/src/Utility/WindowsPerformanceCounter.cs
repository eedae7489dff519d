/*
 * Windows performance counter that creates the underlying PerformanceCounter only when the base
 * class reports the counter is available on this system.
 */
using System.Diagnostics;
using Relativity.TransferApi.Core.Interfaces.Utility;

namespace Relativity.TransferApi.Core.Utility
{
    internal class WindowsPerformanceCounter : PerformanceCounterBase
    {
        public WindowsPerformanceCounter(ICrossPlatform crossPlatform, string categoryName, string counterName, string processName, bool isReadOnly)
            : base(crossPlatform, categoryName, counterName, processName)
        {
            if (IsAvailableOnSystem)
            {
                // The process name is passed as the counter's instance name. If the counter is
                // unavailable, Counter is left as the base class set it.
                Counter = new PerformanceCounter(categoryName, counterName, processName, isReadOnly);
            }
        }
    }
}
