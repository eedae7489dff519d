/*
 * Reads the documents of a tagged selection in a case page by page and yields them as communicator
 * documents. For each page, it gets an export record, registers the page's definitions with the
 * tracker, resets export status according to the production mode, builds a document factory from
 * the case's fields, and fetches a batch of export documents. Each document the tracker accepts is
 * yielded and then recorded as submitted. identityFieldId is set when the factory is built and is
 * read when the batch is fetched. exportedDocumentsCount accumulates across pages and is reported
 * when the export completes.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;
using DiscoveryPortal.Jobs.Ixvaro.DataSource.FieldReaders;
using DiscoveryPortal.Ixvaro;
using DiscoveryPortal.Ixvaro.Document;
using DiscoveryPortal.Ixvaro.Fields;
using VELMELIA.Communicator;
using VELMELIA.Logging;
using IXVARO.IxvaroInterop.Document;
using IDataReader = VELMELIA.Communicator.IDataReader<DiscoveryPortal.Jobs.Ixvaro.DataSource.IxvaroCommunicatorDocument>;

namespace DiscoveryPortal.Jobs.Ixvaro.DataSource;

/// <summary>
/// All collaborators come from the primary constructor. The cancellation token is captured here, so
/// it covers every enumeration of ReadAll.
/// </summary>
internal sealed class IxvaroDataReader(
    JobDefinitionId jobDefinitionId,
    IxvaroDataSourceConfiguration configuration,
    IxvaroDocumentTracker documentTracker,
    IReadOnlyCollection<IDocumentIdentifier> retryables,
    IIxvaroExporter ixvaroExporter,
    IMessageBus messageBus,
    CancellationToken cancellationToken,
    IIxvaroJobRepository ixvaroRepository) : IIxvaroDataReader
{
    /// <summary>
    /// Set by CreateDocumentFactory and read by GetBatch. The loop builds the factory before
    /// fetching each batch so that this field is already filled in.
    /// </summary>
    private IxvaroFieldId identityFieldId;
    /// <summary>
    /// Reset to zero at the start of each enumeration. It counts only documents that were yielded
    /// and then marked submitted.
    /// </summary>
    private int exportedDocumentsCount = 0;

    public event InitializationMessageDelegate? InitializationMessage;

    /// <summary>
    /// The iterator is lazy, so no repository call happens until the caller starts enumerating.
    /// Each new enumeration reruns the whole sequence from the first page.
    /// </summary>
    public IAsyncEnumerable<IxvaroCommunicatorDocument> ReadAll() => GetDocumentsAsync();

    /// <summary>
    /// Returns true only for a non-null batch with at least one element. The attribute lets callers
    /// use batch without a null check after a true result.
    /// </summary>
    private static bool BatchHasDocuments([NotNullWhen(true)] IEnumerable<IxvaroExportDocument>? batch)
    {
        return batch != null && batch.Any();
    }

    private IxvaroCommunicatorDocumentFactory CreateDocumentFactory(IxvaroCase ixvaroCase, IReadOnlyCollection<IxvaroDocumentDefinition> docs, IxvaroFieldId identityId, IReadOnlyCollection<IxvaroFieldId> selectedFieldIds)
    {
        identityFieldId = identityId;
        // All fields of the case are fetched again on every call, which means once per page.
        List<IxvaroField> allFields = ixvaroRepository.GetFields(ixvaroCase.CaseId).ToList();

        // This relies on every selected Custom-typed field being an IxvaroCustomField; Cast throws
        // InvalidCastException otherwise.
        IReadOnlyCollection<IxvaroCustomField> customFields = allFields.Where(f => f.Type == Domain.Fields.FieldType.Custom).
            Where(f => selectedFieldIds.Contains(f.Id)).
            Cast<IxvaroCustomField>().ToList();

        // Flattens the child field ids of the selected custom fields. The query is deferred, so it
        // is re-enumerated for each Contains check below.
        IEnumerable<IxvaroFieldId> customFieldsChildIds = customFields.SelectMany(customField => customField.Fields, (customField, fieldId) => fieldId);

        // An extended field is kept when it is selected itself or is a child of a selected custom
        // field. For example, if custom field C with extended children A and B is selected, A and
        // B are kept even though neither is selected.
        IReadOnlyCollection<IxvaroField> extendedFields = allFields.Distinct().Where(f => f.IsExtended).
                                                     Where(f => selectedFieldIds.Contains(f.Id) || customFieldsChildIds.Contains(f.Id)).
                                                     ToList();

        IReadOnlyCollection<IxvaroField> longTextFields = allFields.Where(f => f.Type == Domain.Fields.FieldType.LongText).
                                                         Where(f => selectedFieldIds.Contains(f.Id)).
                                                         ToList();
        IReadOnlyCollection<FieldReader> fieldReaders = FieldReaderFactory.Create(configuration, docs, selectedFieldIds, extendedFields, longTextFields, customFields);

        return new IxvaroCommunicatorDocumentFactory(ixvaroCase, identityFieldId, fieldReaders);
    }
    
    private IReadOnlyCollection<IxvaroExportDocument> GetBatch(List<ConcreteIxvaroDocument> selectedDocuments, IxvaroExport export)
    {
        // Measures only the batch fetch, for the log line below.
        Stopwatch stopWatch = Stopwatch.StartNew();
        var ignoredIds = documentTracker.GetIgnoredIds();

        // Ids the tracker reports as ignored are passed along so the repository can skip them.
        // Per-document failures come back in errors instead of being thrown.
        var batch = ixvaroRepository.GetExportDocuments(ixvaroExporter, identityFieldId, configuration.CaseId, export,
            configuration.ExportNativesAsLinks, configuration.DocumentBatchSize, ignoredIds,
            cancellationToken, out var errors, selectedDocuments);

        if (errors.Any())
        {
            // Each error becomes a DocumentError keyed by the document id as a string. The batch
            // is still returned, so the documents that succeeded continue.
            var documentErrors = errors.Select(u => new DocumentError()
            {
                SourceDocumentId = new IxvaroExportDocumentIdentifier(u.DocumentId.ToString()),
                Exception = new Exception(u.ErrorDetails)
            }).ToList();
            MessageBusExceptions.DocumentError(messageBus, jobDefinitionId, documentErrors);
        }

        Log.Info($"Created batch of {batch.Count} {nameof(IxvaroExportDocument)}, skipping {ignoredIds.Count} documents in {stopWatch.ElapsedMilliseconds}ms");

        return batch;
    }

    private async IAsyncEnumerable<IxvaroCommunicatorDocument> GetDocumentsAsync()
    {
        var stopWatch = Stopwatch.StartNew();
        IxvaroCommunicatorDocument? value = null;
        // This is the only await; all other work in the iterator runs synchronously.
        await Task.CompletedTask;
        InitializationMessage?.Invoke("Initializing");
        IxvaroCase ixvaroCase = ixvaroRepository.GetCase(configuration.CaseId);
        exportedDocumentsCount = 0;
        MessageBusExceptions.JobProgress(messageBus, jobDefinitionId, new JobUploadProgress() { Status = $"Enumerating Documents..."});
        
        FileCounts initialDocumentCounts = ixvaroRepository.GetDocumentCounts(configuration.IxvaroExportDefinition, configuration.IxvaroExportDefinition.SelectedTagName);

        // The ?? binds tighter than ?:, so each term is the count or zero. For example, with
        // natives 10, text 10, images 4 and only natives and full text included, the total is 20.
        int docsCount = (configuration?.IxvaroExportDefinition?.IncludeNatives ?? false ? initialDocumentCounts.NativeFileCount : 0) +
                        (configuration?.IxvaroExportDefinition?.IncludeFullText ?? false ? initialDocumentCounts.TextFileCount : 0) +
                        (configuration?.IxvaroExportDefinition?.IncludeImages ?? false ? initialDocumentCounts.ImageFileCount : 0);

        MessageBusExceptions.JobProgress(messageBus, jobDefinitionId, new JobUploadProgress() { Status = $"Initializing Export...", DocumentCount = (docsCount) });
        MessageBusExceptions.IxvaroExportTotalFilesExpected(messageBus, jobDefinitionId, docsCount);

        // This check runs before any export work. Duplicate identity values in the tagged set end
        // the enumeration with an exception. A missing export definition is passed as an empty tag
        // name.
        if (!ixvaroRepository.ValidateIdentityFieldUniqueness(configuration.IdentityField.Id, configuration.CaseId, configuration.IxvaroExportDefinition?.SelectedTagName ?? ""))
        {
            var exceptionDetails = $"The IXVARO field being used as the identity field, '{configuration.IdentityField.Name}' contains non-unique values in the records that would be exported to Relativity.";
            var exception = new NonUniqueIdentityValueException(exceptionDetails);
            Log.Error(exception.ToLogMessage());
            throw exception;
        }

        IxvaroExport? export = null;
        string? cursor = null;
        // cursor and offset are passed by ref, so each repository call advances the paging. The
        // loop stops at the first empty page.
        int offset = 0;

        var batch = ixvaroRepository.GetSelectedDocumentsBatch(ixvaroCase.CaseId, configuration.IxvaroExportDefinition.SelectedTagName, configuration.DocumentBatchSize, ref cursor, ref offset, includeFamily: true);

        while(batch.Any())
        {
            export = ixvaroRepository.GetOrCreateIxvaroExport(configuration.IxvaroExportDefinition, configuration.ExportId, batch);

            //The Document Ids are not stored with the export (for performance) so we need to clear this list
            var modifiedExport = export with { CompletedDocumentIds = [], ExportableDocuments = [], DocumentIds = [] };

            IReadOnlyCollection<IxvaroDocumentDefinition> docs = ixvaroRepository.GetDocumentDefinitions(configuration.CaseId, export, batch);

            Log.Info($"IXVARO document factory created using {docs.Count} documents in { stopWatch.ElapsedMilliseconds}ms");
            // Registers this page's definitions with the tracker before any CanProcess check on
            // its documents.
            PreLoadDocuments(docs);
            stopWatch.Restart();

            // AllDocuments resets status for the whole page. RetryErrors resets only the retryable
            // ids that belong to the page.
            if (configuration.ProductionMode == IxvaroProductionMode.AllDocuments)
            {
                InitializationMessage?.Invoke("Identifying documents");
                ixvaroRepository.ResetExportedDocuments(configuration.CaseId, modifiedExport);
                Log.Info($"Resetting IXVARO document export status on export {export.Name} of case {ixvaroCase.Name} in {stopWatch.ElapsedMilliseconds}ms");
            }
            else if (configuration.ProductionMode == IxvaroProductionMode.RetryErrors)
            {
                InitializationMessage?.Invoke("Preparing errors for processing");
                // ToDictionary throws if the page holds two definitions with the same id.
                var idMap = docs.ToDictionary(d => (IDocumentIdentifier)new IxvaroExportDocumentIdentifier(d.Id.ToString()), d => d.Id);
                // Only retryable identifiers that map to a document in this batch are reset here;
                // the others belong to other pages.
                var documentsToReset = retryables.Where(idMap.ContainsKey).Select(r => idMap[r]).ToList();
                ixvaroRepository.ResetExportedDocuments(configuration.CaseId, modifiedExport, documentsToReset);
                Log.Info($"Reset Ixvaro {retryables.Count} export document errors status on export {export.Name} of case {ixvaroCase.Name} in {stopWatch.ElapsedMilliseconds}ms");
            }

            // This call must come before GetBatch because it sets identityFieldId, which GetBatch
            // passes to the repository.
            var documentFactory = CreateDocumentFactory(ixvaroCase, docs, configuration.IdentityField.Id, configuration.FieldsToRead);
            var documentBatch = GetBatch(batch, export);

            // This reports a job failure without stopping. An empty batch simply yields nothing,
            // and paging continues.
            if (!documentBatch.Any())
            {
                MessageBusExceptions.JobFailed(messageBus, jobDefinitionId, new Exception("No documents could be created for export."));
            }
            
            cancellationToken.ThrowIfCancellationRequested();
            foreach (var document in documentBatch)
            {
                cancellationToken.ThrowIfCancellationRequested();
                
                // Documents the tracker rejects are skipped without being counted.
                if (!documentTracker.CanProcess(document))
                {
                    continue;
                }
                
                var identity = documentFactory.GetIdentityFieldValue(document);

                value = documentFactory.CreateDocument(document);
                // Execution resumes here only when the consumer asks for the next item. If
                // enumeration stops after a yield, that document is neither marked submitted nor
                // counted.
                yield return value;

                documentTracker.Submitted(document, identity);
                exportedDocumentsCount += 1;
            }

            batch = ixvaroRepository.GetSelectedDocumentsBatch(ixvaroCase.CaseId, configuration.IxvaroExportDefinition.SelectedTagName, configuration.DocumentBatchSize, ref cursor, ref offset, includeFamily: true);
        }

        // export stays null only when the first page is empty, and in that case no completion is
        // reported.
        if (export != null)
        {
            MessageBusExceptions.IxvaroExportComplete(messageBus, jobDefinitionId, exportedDocumentsCount);
            ixvaroExporter.CompleteExport(configuration.CaseId, export, exportedDocumentsCount);
        }
    }

    /// <summary>
    /// Runs once per page, so the tracker accumulates definitions across pages. In RetryErrors
    /// mode, the retryable ids are passed to the tracker again for each page.
    /// </summary>
    private void PreLoadDocuments(IReadOnlyCollection<IxvaroDocumentDefinition> docs)
    {
        foreach (IxvaroDocumentDefinition doc in docs)
        {
            documentTracker.Add(doc);
        }

        if (configuration.ProductionMode == IxvaroProductionMode.RetryErrors)
        {
            documentTracker.FlagAllDocumentsAsUploaded(retryables);
        }
    }
}
