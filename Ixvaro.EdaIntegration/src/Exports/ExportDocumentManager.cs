/*
 * Gives access to the documents of one export and records which of them a client has received. All
 * streams documents in batches from an export document provider. The Mark methods set or clear the
 * API-exported flag on export items through the case's ExportItemsModel, always for the export ID
 * fixed at construction.
 */
using EdaIntegrationContract;
using EdaIntegrationContract.Exports;
using IXVARO.Eda.Models;
using IXVARO.EdaData.Exports;
using Ixvaro.EdaIntegration.Document;
using System.Collections.Generic;
using System.Linq;

namespace Ixvaro.EdaIntegration.Exports
{
    public class ExportDocumentManager : IExportDocumentManager
    {
        private readonly IEdaCase EdaCase;

        private readonly int _exportId;

        internal ExportDocumentManager(IEdaCase edaCase, int exportId)
        {
            EdaCase = edaCase;
            _exportId = exportId;
        }

        /// <summary>
        /// An iterator, so nothing is read until enumeration starts. It pulls batches of 100 from a
        /// single provider instance, yields each document and stops at the first empty batch.
        /// includeReceivedDocs is passed to the provider, which decides what it returns.
        /// </summary>
        public IEnumerable<IExportDocument> All(bool includeReceivedDocs = false)
        {
            var reader = new ApiExportDocumentProvider(EdaCase, _exportId, includeReceivedDocs);
            var current = reader.GetBatch(100)
                .Select(x => (ExportDocument)x).ToArray();

            while (current.Any())
            {
                foreach (var doc in current)
                    yield return doc;

                current = reader.GetBatch(100)
                    .Select(x => (ExportDocument)x).ToArray();
            }
        }

        public void MarkAsNotReceived(int documentId)
        {
            EdaCase.ExportItemsModel.UpdateIsApiExported(_exportId, new[] { documentId }, false);
        }

        public void MarkAsNotReceived(IEnumerable<int> documentIds)
        {
            var ids = documentIds.ToArray();

            // The sequence is copied into an array once and rejected before any update if it holds
            // more than 1000 IDs; exactly 1000 is allowed.
            if (ids.Length> 1000)
                throw new EdaApiException("The maximum number of documents that can updated at one time is " + 1000);

            EdaCase.ExportItemsModel.UpdateIsApiExported(_exportId, ids, false);
        }

        public void MarkAsReceived(int documentId)
        {
            EdaCase.ExportItemsModel.UpdateIsApiExported(_exportId, new[] { documentId }, true);
        }

        public void MarkAsReceived(IEnumerable<int> documentIds)
        {
            var ids = documentIds.ToArray();

            // The same 1000-ID cap as the unmark overload, also checked before anything is
            // written.
            if (ids.Length > 1000)
                throw new EdaApiException("The maximum number of documents that can be marked as received at one time is " + 1000);

            EdaCase.ExportItemsModel.UpdateIsApiExported(_exportId, ids, true);
        }
    }
}
