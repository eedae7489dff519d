using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Transfers;
using Serilog;
using System;

namespace Relativity.TransferApi.Core.Interfaces.Transfers
{
	internal interface ITransferContextFactory
	{
		/// <summary>
		/// A new context for each correlation id.
		/// </summary>
		ITransferContext Create(Guid correlationId);
	}
}
