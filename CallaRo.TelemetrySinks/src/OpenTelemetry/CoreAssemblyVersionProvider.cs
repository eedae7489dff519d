/*
 * Reports the version of the loaded assembly named by _CORE_ASSEMBLY_NAME for metric resource
 * attributes, or "N/A" when no such assembly is loaded.
 */
using System;
using System.Linq;

namespace CallaRo.TelemetrySinks.OpenTelemetry
{
	internal sealed class CoreAssemblyVersionProvider
	{
		private const string _VERSION_NOT_AVAILABLE = "N/A";
		private const string _CORE_ASSEMBLY_NAME = "Relativity.TransferApi.Core";

		/// <summary>
		/// Scanned once, on first read; an assembly loaded later is not seen by this instance.
		/// </summary>
		private readonly Lazy<string> _version = new Lazy<string>(GetVersion);

		public string Version => _version.Value;

		private static string GetVersion()
		{
			return
				AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => x.GetName().Name == _CORE_ASSEMBLY_NAME)?
					.GetName().Version.ToString() ?? _VERSION_NOT_AVAILABLE;
		}
	}
}
