/*
 * Holds two forms of the transfer data folder: a resolved path and a redacted one. The
 * parameterless constructor builds both as Relativity/TransferApi under the user's
 * application-data folder. The redacted form keeps the literal %APPDATA% placeholder instead of
 * the resolved location.
 */
using System;
using System.IO;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Telemetry;

namespace Relativity.TransferApi.Core.Utility
{
	/// <inheritdoc cref="IConfigurationProvider"/>
	internal class ConfigurationProvider : IConfigurationProvider
	{
		public ConfigurationProvider() : this(
			Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Relativity", "TransferApi"),
			Path.Combine("%APPDATA%", "Relativity", "TransferApi"))
		{
		}

		public ConfigurationProvider(string transfersDataPath, string redactedTransfersDataPath)
		{
			TransfersDataPath = transfersDataPath;
			RedactedTransfersDataPath = redactedTransfersDataPath;
		}

		/// <inheritdoc cref="IConfigurationProvider"/>
		public string TransfersDataPath { get; }

		/// <inheritdoc cref="IConfigurationProvider"/>
		public string RedactedTransfersDataPath { get; }
	}
}
