/*
 * Captures the API version, the client name and a transfer mode for telemetry. The mode is found
 * by searching the provider assembly name for each TransferMode name.
 */
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Logging;
using System;

namespace Relativity.TransferApi.Core.Telemetry
{
	internal class TransferApiContext
	{
		public TransferApiContext(IAssemblyInfoProvider assemblyInfoProvider, string clientName)
		{
			Version = assemblyInfoProvider.Version;
			ClientName = clientName;
			SetTransferMode(assemblyInfoProvider);
		}

		public string ClientName { get; }

		public Version Version { get; }

		public string Mode { get; private set; }

		/// <summary>
		/// Names are tried in declaration order and the first substring match wins, using
		/// case-sensitive Contains. "Foo.Azure.dll" gives "Azure". A name containing both Azure and
		/// Web gives Azure. No match leaves Mode null.
		/// </summary>
		private void SetTransferMode(IAssemblyInfoProvider assemblyInfoProvider)
		{
			foreach (string modeName in Enum.GetNames(typeof(TransferMode)))
			{
				if (assemblyInfoProvider.ProviderAssemblyName.Contains(modeName))
				{
					Mode = modeName;
					return;
				}
			}
		}

		private enum TransferMode
		{
			Azure,
			Web
		}
	}
}
