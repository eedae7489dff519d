using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Ixvaro;
using DiscoveryPortal.Ixvaro.Document;
using DiscoveryPortal.Ixvaro.Fields;
using DiscoveryPortal.Jobs.Ixvaro;
using DiscoveryPortal.Jobs.Ixvaro.DataDestination;
using IXVARO.IxvaroInterop.Document;
using Xunit;

namespace DiscoveryPortal.Jobs.Tests
{
    public class IxvaroWriterTests
    {
        /// <summary>The case's import as IxvaroImporter reports it: each document added, then the batch complete.</summary>
        private sealed class ImportingCase : IIxvaroJobRepository
        {
            public void AddDocumentsToIxvaroCase(IxvaroCaseId ixvaroCaseId, string ixvaroCaseName, string newVirtualPath, string ftmDbConnectionString,
                IList<IxvaroImportDocument> documents, string tagName, CancellationToken cancellationToken, IProgress<IxvaroWriterProgress> progress = null)
            {
                // One report per import call: DocumentCount is the batch size, and each document's
                // FileSize is added as a completed document, so a batch of sizes 10 and 5 reports
                // 2 documents and 15 bytes.
                var report = new IxvaroWriterProgress { DocumentCount = documents.Count };
                foreach (var document in documents) report.AddCompletedDocument(document.FileSize);
                // The report is marked complete only after every document has been added, so the
                // writer sees a finished batch in a single report.
                report.BatchIsComplete = true;
                // The report goes out synchronously on the caller's thread before the import call
                // returns.
                progress.Report(report);
            }

            /// <summary>
            /// Apart from the import call, this is the only member that answers instead of
            /// throwing.
            /// </summary>
            public string GetDecryptedFtmConnectionString() => string.Empty;
            /// <summary>
            /// The members from here on throw NotSupportedException, so any call to them fails the
            /// test.
            /// </summary>
            public IxvaroCaseId AddNewCaseToRepository(string homeDirectory) => throw new NotSupportedException();
            public IxvaroCase GetCase(IxvaroCaseId ixvaroCaseId) => throw new NotSupportedException();
            public string GetCaseConnectionString(string caseName) => throw new NotSupportedException();
            public IReadOnlyCollection<IxvaroDocumentDefinition> GetDocumentDefinitions(IxvaroCaseId ixvaroCaseId, IxvaroExport ixvaroExport, List<ConcreteIxvaroDocument> selectedDocuments) => throw new NotSupportedException();
            public IxvaroExport GetExport(IxvaroCaseId ixvaroCaseId, IxvaroExportId ixvaroExportId) => throw new NotSupportedException();
            public IReadOnlyCollection<IxvaroExportDocument> GetExportDocuments(IIxvaroExporter ixvaroExporter, IxvaroFieldId identityFieldId, IxvaroCaseId ixvaroCaseId, IxvaroExport export, bool exportNativesAsLinks, int batchSize,
                IReadOnlyCollection<IxvaroDocumentId> ignoredDocuments, CancellationToken cancellationToken, out IList<(IxvaroDocumentId DocumentId, string ErrorDetails)> unprocessedDocs, List<ConcreteIxvaroDocument> selectedDocuments) => throw new NotSupportedException();
            public IEnumerable<IxvaroField> GetFields(IxvaroCaseId ixvaroCaseId) => throw new NotSupportedException();
            public string GetManagementConnectionString() => throw new NotSupportedException();
            public void MarkAsExported(IxvaroCaseId ixvaroCaseId, IxvaroExportId ixvaroExportId, IEnumerable<IxvaroDocumentId> completedIdNumbers) => throw new NotSupportedException();
            public void ResetExportedDocuments(IxvaroCaseId ixvaroCaseId, IxvaroExport ixvaroExport) => throw new NotSupportedException();
            public void ResetExportedDocuments(IxvaroCaseId ixvaroCaseId, IxvaroExport export, IEnumerable<IxvaroDocumentId> idsToReset) => throw new NotSupportedException();
            public bool ValidateIdentityFieldUniqueness(IxvaroFieldId identityFieldId, IxvaroCaseId ixvaroCaseId, string tagName) => throw new NotSupportedException();
            public IxvaroExport GetOrCreateIxvaroExport(IxvaroExportDefinition definition, IxvaroExportId exportId, List<ConcreteIxvaroDocument> selectedDocuments) => throw new NotSupportedException();
            public List<ConcreteIxvaroDocument> GetSelectedDocuments(IxvaroCaseId ixvaroCaseId, string tagName) => throw new NotSupportedException();
            public List<ConcreteIxvaroDocument> GetSelectedDocumentsBatch(IxvaroCaseId ixvaroCaseId, string tagName, int batchSize, ref string lastPath, ref int lastDocOrder, bool includeFamily = true) => throw new NotSupportedException();
            public FileCounts GetDocumentCounts(IxvaroExportDefinition ixvaroExportDefinition, string tagName) => throw new NotSupportedException();
        }

        [Fact]
        public async Task Each_completed_batch_reports_the_upload_totals_so_far()
        {
            // The configuration names a case and a folder structure, and sets a short
            // CompletionWait.
            var configuration = new IxvaroTargetConfiguration { CaseName = "Case", FolderStructure = @"Root\Mail", CompletionWait = TimeSpan.FromMilliseconds(20) };
            var writer = new IxvaroWriter(new JobDefinitionId(Guid.NewGuid()), configuration, new MemoryJobExecutionRepository(), new ImportingCase(), CancellationToken.None);
            var completed = new List<(int, long)>();
            // The handler appends each (count, size) pair in the order the events are raised.
            writer.UploadComplete += (count, size) => completed.Add((count, size));

            // The first batch holds two documents of 10 and 5 bytes.
            await writer.Write(new[] { new IxvaroImportDocument { FileSize = 10 }, new IxvaroImportDocument { FileSize = 5 } });
            // The second write is awaited after the first, so its event cannot arrive before the
            // first batch's event.
            await writer.Write(new[] { new IxvaroImportDocument { FileSize = 7 } });

            // The totals build up across batches: after the first batch (2, 10+5=15), then after
            // the 7-byte document (2+1=3, 15+7=22). A per-batch total would give (1, 7) instead.
            Assert.Equal(new[] { (2, 15L), (3, 22L) }, completed);
        }
    }
}
