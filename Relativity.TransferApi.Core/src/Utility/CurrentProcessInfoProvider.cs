/*
 * Exposes the current process name and a name derived from the current app domain. Both are
 * computed once per process and cached in static, thread-safe Lazy fields that all instances
 * share.
 */
using System;
using System.Diagnostics;
using System.Runtime.Versioning;
using System.Threading;
using Relativity.TransferApi.Core.Interfaces.Utility;

namespace Relativity.TransferApi.Core.Utility
{
	internal class CurrentProcessInfoProvider : IProcessInfoProvider
	{
		private static readonly Lazy<string> _PROCESS_NAME = new Lazy<string>(GetProcessName, LazyThreadSafetyMode.ExecutionAndPublication);
		private static readonly Lazy<string> _INSTANCE_NAME_FOR_NET_FRAMEWORK_COUNTERS = new Lazy<string>(GetInstanceNameForDotnetCounters, LazyThreadSafetyMode.ExecutionAndPublication);

		public string ProcessName => _PROCESS_NAME.Value;
		public string InstanceNameForNetFrameworkCounters => _INSTANCE_NAME_FOR_NET_FRAMEWORK_COUNTERS.Value;

		private static string GetProcessName()
		{
			return Process.GetCurrentProcess().ProcessName;
		}

		private static string GetInstanceNameForDotnetCounters()
		{
			string appDomainName = GetCurrentAppDomainName();
			// The friendly name is lower-cased and then passed to
			// VersioningHelper.MakeVersionSafeName, which turns a machine-scoped name into one
			// that is distinct at app-domain scope.
			return VersioningHelper.MakeVersionSafeName(appDomainName.ToLower(), ResourceScope.Machine, ResourceScope.AppDomain);
		}

		private static string GetCurrentAppDomainName()
		{
			return AppDomain.CurrentDomain.FriendlyName;
		}
	}
}
