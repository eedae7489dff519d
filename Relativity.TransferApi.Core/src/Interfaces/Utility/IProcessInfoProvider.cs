using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Utility;
using System;
using System.Diagnostics;
using System.Runtime.Versioning;
using System.Threading;

namespace Relativity.TransferApi.Core.Interfaces.Utility
{
	internal interface IProcessInfoProvider
	{
		string ProcessName { get; }
		/// <summary>
		/// The instance name that .NET Framework counters use for this process.
		/// </summary>
		string InstanceNameForNetFrameworkCounters { get; }
	}
}
