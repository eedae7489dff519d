/*
 * Creates the existence check for single-file downloads: the shared validator compares the
 * fileshare path, then requires the file name given here to equal the existing job's file name.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CallaRo.Azure.Interfaces.Pipelines.Common.Validators;
using CallaRo.Azure.Interfaces.Pipelines.Common.Validators.Factories;
using CallaRo.Core.Interfaces.Backend.Connectors;

namespace CallaRo.Azure.Pipelines.Common.Validators.Factories
{
    internal class ExistingFileDownloadJobValidatorFactory : IExistingFileTransferJobValidatorFactory
    {
        public IExistingJobValidator Create(ITransferServiceConnector transferServiceConnector, string filesharePath, Guid transferJobId, string fileName)
        {
            return new ExistingJobValidator(transferServiceConnector, filesharePath, transferJobId, new ExistingSingleFileDownloadJobSubValidator(fileName));
        }
    }
}
