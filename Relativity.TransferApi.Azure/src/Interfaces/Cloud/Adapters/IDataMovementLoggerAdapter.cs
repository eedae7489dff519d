/*
 * Wraps a Serilog logger as the logger type that Azure Data Movement accepts.
 */
using Microsoft.Azure.Storage.DataMovement;
using Serilog;

namespace Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters
{
    internal interface IDataMovementLoggerAdapter
    {
        IDataMovementLogger Adapt(ILogger logger);
    }
}
