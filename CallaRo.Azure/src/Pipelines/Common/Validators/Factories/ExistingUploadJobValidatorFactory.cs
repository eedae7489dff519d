/*
 * Creates the existence check for uploads: the shared validator compares the fileshare path, then
 * rejects the job if it is registered as a download and otherwise reports it as existing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CallaRo.Azure.Interfaces.Pipelines.Common.Validators;
using CallaRo.Azure.Interfaces.Pipelines.Common.Validators.Factories;
using CallaRo.Core.Interfaces.Backend.Connectors;

namespace CallaRo.Azure.Pipelines.Common.Validators.Factories
{
    internal class ExistingUploadJobValidatorFactory : IExistingDirectoryTransferJobValidatorFactory
    {
        public IExistingJobValidator Create(ITransferServiceConnector transferServiceConnector, string filesharePath, Guid transferJobId)
        {
            return new ExistingJobValidator(transferServiceConnector, filesharePath, transferJobId, new ExistingUploadJobSubValidator());
        }
    }
}
