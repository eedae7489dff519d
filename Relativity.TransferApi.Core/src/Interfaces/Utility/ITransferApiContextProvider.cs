using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Telemetry;
using Relativity.TransferApi.Core.Utility;

namespace Relativity.TransferApi.Core.Interfaces.Utility
{
	internal interface ITransferApiContextProvider
	{
		/// <summary>
		/// Context describing this Transfer API instance.
		/// </summary>
		TransferApiContext GetContext();
	}
}
