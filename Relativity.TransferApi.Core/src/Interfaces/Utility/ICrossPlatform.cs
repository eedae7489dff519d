using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Properties;
using Relativity.TransferApi.Core.Utility;
using System;
using System.Runtime.InteropServices;

namespace Relativity.TransferApi.Core.Interfaces.Utility
{
	internal interface ICrossPlatform
	{
		/// <summary>
		/// PerformanceCounterBase reads counters only when this is true.
		/// </summary>
		bool IsWindows { get; }
		OSPlatform GetOSPlatform();
	}
}
