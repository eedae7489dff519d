using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Core.Transfers;
using Serilog;
using Serilog.Context;
using System;

namespace Relativity.TransferApi.Core.Interfaces.Logging
{
	internal interface ILoggerConfigurator
	{
		/// <summary>
		/// Takes the base Serilog logger and returns the one to use for that transfer.
		/// </summary>
		Serilog.ILogger ConfigureForTransfer(Guid correlationId, TransferDirection transferDirection, TransferObjectType transferObjectType, Serilog.ILogger logger);
	}
}
