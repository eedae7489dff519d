using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Utility;
using Relativity.TransferApi.Core.Utility.Machine;
using Serilog;

namespace Relativity.TransferApi.Core.Interfaces.Utility.Machine
{
	internal interface IDriveInformationProviderFactory
	{
		/// <summary>
		/// One provider per node; the node decides which drive is described.
		/// </summary>
		IDriveInformationProvider Create(INode node);
	}
}
