/*
 * Declares the job-level operations on a case. These add imported documents and decrypt the
 * connection string. They build definitions and export documents for a selection. They also record
 * or reset which documents are exported and check that an identity field is unique within a tag.
 */
using DiscoveryPortal.Ixvaro.Document;
using DiscoveryPortal.Ixvaro.Fields;
using IXVARO.IxvaroInterop.Document;
using System;
using System.Collections.Generic;
using System.Threading;

namespace DiscoveryPortal.Ixvaro
{
    public interface IIxvaroJobApi
    {
        /// <summary>
        /// Takes the same parameters in the same order as the importer's method of this name.
        /// </summary>
        void AddDocumentsToIxvaroCase(string caseConfigurationPath, string ixvaroDbConnectionString, string newVirtualPath, string ftmDbConnectionString,
            IList<IxvaroImportDocument> documents, string tagName, CancellationToken cancellationToken, IProgress<IxvaroWriterProgress>? progress = null);

        /// <summary>
        /// The decrypting counterpart of GetEncryptedFtmConnectionString on IIxvaroImporter.
        /// </summary>
        string GetDecryptedFtmConnectionString(IxvaroConfiguration ixvaroConfiguration);

        IReadOnlyCollection<IxvaroDocumentDefinition> GetDocumentDefinitions(string caseConfigurationPath, IxvaroCaseId ixvaroCaseId, IxvaroExport ixvaroExport, List<ConcreteIxvaroDocument> selectedDocuments);

        /// <summary>
        /// Gathers export documents in batches of batchSize through the given exporter, skipping
        /// ignoredDocuments. Documents that could not be handled come back in unprocessedDocs, each
        /// paired with a string.
        /// </summary>
        IReadOnlyCollection<IxvaroExportDocument> GetExportDocuments(
            IIxvaroExporter ixvaroExporter,
            IxvaroFieldId identityFieldId,
            string caseConfigurationPath,
            IxvaroCaseId ixvaroCaseId,
            IxvaroExport export,
            bool exportNativesAsLinks,
            int batchSize,
            IReadOnlyCollection<IxvaroDocumentId> ignoredDocuments,
            CancellationToken cancellationToken,
            out IList<(IxvaroDocumentId documentId, string)> unprocessedDocs,
            List<ConcreteIxvaroDocument> selectedDocuments);

        void MarkAsExported(IxvaroCaseId ixvaroCaseId, IxvaroExportId ixvaroExportId, IEnumerable<IxvaroDocumentId> completedIds);

        /// <summary>
        /// This overload takes the whole export, while the next one takes only the listed ids.
        /// </summary>
        void ResetExportedDocuments(IxvaroCaseId ixvaroCaseId, IxvaroExport ixvaroExport);

        void ResetExportedDocuments(IxvaroCaseId ixvaroCaseId, IxvaroExport ixvaroExport, IEnumerable<IxvaroDocumentId> idsToReset);

        /// <summary>
        /// Returns whether the identity field's values are unique among documents carrying the
        /// named tag.
        /// </summary>
        bool ValidateIdentityFieldUniqueness(string caseConfigurationPath, IxvaroFieldId identityFieldId, string tagName);
    }
}
