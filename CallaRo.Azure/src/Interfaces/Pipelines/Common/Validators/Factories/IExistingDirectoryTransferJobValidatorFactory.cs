/*
 * Creates an existing-job validator for a directory transfer from the service connector, the
 * fileshare path and the transfer job id.
 */
using System;
using CallaRo.Core.Interfaces.Backend.Connectors;

namespace CallaRo.Azure.Interfaces.Pipelines.Common.Validators.Factories
{
    internal interface IExistingDirectoryTransferJobValidatorFactory
    {
        IExistingJobValidator Create(ITransferServiceConnector transferServiceConnector, string filesharePath, Guid transferJobId);
    }
}
