/*
 * Builds a directory node from an Azure storage URI. The URI is split into account, container and
 * relative path, a context builder is chosen from the account host, and the relative path is added
 * only when it is present. A host that is neither a blob nor an ADLS address is logged and
 * rejected with ArgumentException.
 */
using System;
using Relativity.DataTransfer.Nodes;
using CallaRo.Azure.Utility.Extensions;
using Relativity.TransferApi.Azure.Interfaces.Nodes;
using Relativity.TransferApi.Azure.Nodes;
using Relativity.TransferApi.Core.Nodes;
using Serilog;

namespace CallaRo.Azure.Utility
{
    internal static class AzureToNodeConverter
    {
        public static IDirectory ToDirectoryNode(Uri path, ILogger logger)
        {
            Uri storageAccount = AzurePathInterpreter.GetStorageAccount(path);
            string container = AzurePathInterpreter.GetContainer(path);
            string relativePath = AzurePathInterpreter.GetRelativePath(path);

            return CreateDirectoryNode(storageAccount, container, relativePath, logger);
        }

        private static IDirectory CreateDirectoryNode(Uri storageAccount, string container, string relativePath, ILogger logger)
        {
            INodeBuilder nodeBuilder = GetContextBuilder(storageAccount, logger)
                .WithContext(container, storageAccount);

            // A URI that names only the container yields an empty relative path, and in that case
            // no relative path is set on the builder.
            if (!string.IsNullOrEmpty(relativePath))
            {
                nodeBuilder.WithRelativePath(relativePath);
            }

            return nodeBuilder.CreateDirectory();
        }

        private static IContextBuilder GetContextBuilder(Uri storageAccount, ILogger logger)
        {
            // Both blob and ADLS addresses get the same blob builder.
            if (storageAccount.IsBlobAddress() || storageAccount.IsAdlsAddress())
            {
                return AzureNodeBuilder.Blob;
            }

            string errorMessage = $"Unable to create Azure storage from {storageAccount} address.";
            var exception = new ArgumentException(errorMessage);
            // The error is written to the log with the address before the exception leaves the
            // method.
            logger.Error(exception, errorMessage);

            throw exception;
        }
    }
}
