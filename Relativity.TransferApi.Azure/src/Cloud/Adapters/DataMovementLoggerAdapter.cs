/*
 * Wraps a Serilog logger in a new DataMovementLogger on each call, returned through the
 * IDataMovementLogger interface.
 */
using Microsoft.Azure.Storage.DataMovement;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters;
using Relativity.TransferApi.Azure.Logging;

using Serilog;

namespace Relativity.TransferApi.Azure.Cloud.Adapters
{
	internal class DataMovementLoggerAdapter : IDataMovementLoggerAdapter
	{
		public IDataMovementLogger Adapt(ILogger logger)
		{
			return new DataMovementLogger(logger);
		}
	}
}
