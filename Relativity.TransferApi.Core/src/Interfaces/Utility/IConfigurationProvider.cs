using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Telemetry;
using Relativity.TransferApi.Core.Utility;
using System;
using System.IO;

namespace Relativity.TransferApi.Core.Interfaces.Utility
{
	internal interface IConfigurationProvider
	{
		/// <summary>
		/// Path under which transfer data is kept.
		/// </summary>
		string TransfersDataPath { get; }
	}
}
