using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Dto;
using Relativity.TransferApi.Core.Interfaces.Utility.Machine;
using Relativity.TransferApi.Core.Properties;
using Relativity.TransferApi.Core.Telemetry;
using Relativity.TransferApi.Core.Utility;
using Serilog;
using System;
using System.Runtime.InteropServices;

namespace Relativity.TransferApi.Core.Interfaces.Utility
{
	internal interface IMachineContextProvider
	{
		/// <summary>
		/// Context of the machine behind the given node.
		/// </summary>
		MachineContext GetContext(INode node);
	}
}
