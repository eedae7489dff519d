/*
 * Creates the existence check for directory downloads: the shared validator compares the fileshare
 * path, then requires the job to be a download of a whole directory rather than of one file.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CallaRo.Azure.Interfaces.Pipelines.Common.Validators;
using CallaRo.Azure.Interfaces.Pipelines.Common.Validators.Factories;
using CallaRo.Core.Interfaces.Backend.Connectors;

namespace CallaRo.Azure.Pipelines.Common.Validators.Factories
{
    internal class ExistingDirectoryDownloadJobValidatorFactory : IExistingDirectoryTransferJobValidatorFactory
    {
        public IExistingJobValidator Create(ITransferServiceConnector transferServiceConnector, string filesharePath, Guid transferJobId)
        {
            return new ExistingJobValidator(transferServiceConnector, filesharePath, transferJobId, new ExistingDownloadDirectoryJobSubValidator());
        }
    }
}
