/*
 * Performs a create call at an absolute Data Lake URI. The three overloads differ only in
 * credential: a legacy token, a shared key, or a SAS token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Azure.Storage;
using Relativity.TransferApi.Azure.Cloud.DataLake;

namespace Relativity.TransferApi.Azure.Interfaces.Cloud.DataLake
{
    internal interface IDataLakeClient
    {
        Task CreateAsync(Uri absolutePath, LegacyTokenCredential tokenCredential, CancellationToken cancellationToken);
        
        Task CreateAsync(
            Uri absolutePath,
            StorageSharedKeyCredential sharedKeyCredential,
            CancellationToken cancellationToken
        );
        
        /// <summary>
        /// The SAS overload takes the token as a plain string rather than a credential object.
        /// </summary>
        Task CreateAsync(Uri absolutePath, string sasToken, CancellationToken cancellationToken);
    }
}
