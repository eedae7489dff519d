/*
 * Declares the import contract. It adds documents to a case under a virtual path and tag, with
 * cancellation and optional progress reporting, and builds an encrypted connection string from a
 * configuration.
 */
using DiscoveryPortal.Ixvaro.Document;
using System;
using System.Collections.Generic;
using System.Threading;

namespace DiscoveryPortal.Ixvaro
{
    public interface IIxvaroImporter
    {
        /// <summary>
        /// progress defaults to null, so callers may omit it.
        /// </summary>
        void AddDocumentsToIxvaroCase(string caseConfigurationPath, string ixvaroDbConnectionString, string newVirtualPath, string ftmDbConnectionString, IList<IxvaroImportDocument> documents, string tagName, CancellationToken cancellationToken, IProgress<IxvaroWriterProgress>? progress = null);
        string GetEncryptedFtmConnectionString(IxvaroConfiguration ixvaroConfiguration);
    }
}
