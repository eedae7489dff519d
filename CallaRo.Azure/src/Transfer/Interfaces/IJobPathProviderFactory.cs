/*
 * Creates a job-based path provider from a transfer service connector and a Serilog logger.
 */
using CallaRo.Core.Interfaces.Backend.Connectors;

namespace CallaRo.Azure.Transfer.Interfaces;

internal interface IJobPathProviderFactory
{
    IJobBasedPathProvider Create(ITransferServiceConnector tsc, Serilog.ILogger logger);
}
