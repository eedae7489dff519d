using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Dto;
using Relativity.TransferApi.Core.Utility;
using Relativity.TransferApi.Core.Utility.Machine;
using Serilog;
using System;

namespace Relativity.TransferApi.Core.Interfaces.Utility.Machine
{
	internal interface IDriveInformationProvider
	{
		/// <summary>
		/// Information about the drive of the node this provider was created for.
		/// </summary>
		DriveInformation GetDriveInformation();
	}
}
