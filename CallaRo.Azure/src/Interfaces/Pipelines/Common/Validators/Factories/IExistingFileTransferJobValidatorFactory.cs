/*
 * Creates an existing-job validator for a single file transfer. It takes the file name in addition
 * to the connector, the fileshare path and the job id.
 */
using System;
using CallaRo.Core.Interfaces.Backend.Connectors;

namespace CallaRo.Azure.Interfaces.Pipelines.Common.Validators.Factories
{
    internal interface IExistingFileTransferJobValidatorFactory
    {
        IExistingJobValidator Create(ITransferServiceConnector transferServiceConnector, string filesharePath, Guid transferJobId, string fileName);
    }
}
