using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Telemetry;
using Relativity.TransferApi.Core.Utility;

namespace Relativity.TransferApi.Core.Interfaces.Transfers
{
	internal interface ITransferContextProvider
	{
		/// <summary>
		/// Returns the concrete TransferContext, not ITransferContext.
		/// </summary>
		TransferContext GetContext(ITransfer transfer);
	}
}
