/*
 * Data access for cases: creating cases, reading fields, exports and document definitions,
 * tracking which documents were exported, and adding imported documents to a case. Several members
 * take a list of selected documents, which GetSelectedDocuments or GetSelectedDocumentsBatch
 * return for a tag name.
 */
using DiscoveryPortal.Ixvaro;
using DiscoveryPortal.Ixvaro.Document;
using DiscoveryPortal.Ixvaro.Fields;
using System.Threading;
using IXVARO.IxvaroInterop.Document;

namespace DiscoveryPortal.Jobs.Ixvaro;

internal interface IIxvaroJobRepository
{
    /// <summary>
    /// Returns the id of the new case it creates for the given home directory.
    /// </summary>
    IxvaroCaseId AddNewCaseToRepository(string homeDirectory);

    /// <summary>
    /// The progress reporter is optional and defaults to null; the cancellation token is passed in
    /// before it.
    /// </summary>
    void AddDocumentsToIxvaroCase(IxvaroCaseId ixvaroCaseId, string ixvaroCaseName, string newVirtualPath, string ftmDbConnectionString,
        IList<IxvaroImportDocument> documents, string tagName, CancellationToken cancellationToken, IProgress<IxvaroWriterProgress> progress = null);

    IxvaroCase GetCase(IxvaroCaseId ixvaroCaseId);

    string GetCaseConnectionString(string caseName);

    string GetDecryptedFtmConnectionString();

    IReadOnlyCollection<IxvaroDocumentDefinition> GetDocumentDefinitions(IxvaroCaseId ixvaroCaseId, IxvaroExport ixvaroExport, List<ConcreteIxvaroDocument> selectedDocuments);

    IxvaroExport GetExport(IxvaroCaseId ixvaroCaseId, IxvaroExportId ixvaroExportId);

    /// <summary>
    /// Skips the ignored documents and returns the export documents. Documents that could not be
    /// processed come back through the out list, each with its error details.
    /// </summary>
    IReadOnlyCollection<IxvaroExportDocument> GetExportDocuments(
       IIxvaroExporter ixvaroExporter,
       IxvaroFieldId identityFieldId,
       IxvaroCaseId ixvaroCaseId,
       IxvaroExport export,
       bool exportNativesAsLinks,
       int batchSize,
       IReadOnlyCollection<IxvaroDocumentId> ignoredDocuments,
       CancellationToken cancellationToken,
       out IList<(IxvaroDocumentId DocumentId, string ErrorDetails)> unprocessedDocs,
       List<ConcreteIxvaroDocument> selectedDocuments);

    IEnumerable<IxvaroField> GetFields(IxvaroCaseId ixvaroCaseId);

    string GetManagementConnectionString();

    /// <summary>
    /// Only the documents in completedIdNumbers are flagged, so a partly finished batch can be
    /// recorded.
    /// </summary>
    void MarkAsExported(IxvaroCaseId ixvaroCaseId, IxvaroExportId ixvaroExportId, IEnumerable<IxvaroDocumentId> completedIdNumbers);

    /// <summary>
    /// This overload takes no id list; the overload below resets only the ids given.
    /// </summary>
    void ResetExportedDocuments(IxvaroCaseId ixvaroCaseId, IxvaroExport ixvaroExport);

    void ResetExportedDocuments(IxvaroCaseId ixvaroCaseId, IxvaroExport export, IEnumerable<IxvaroDocumentId> idsToReset);

    /// <summary>
    /// Checks that the identity field is unique among the documents under the given tag.
    /// </summary>
    bool ValidateIdentityFieldUniqueness(IxvaroFieldId identityFieldId, IxvaroCaseId ixvaroCaseId, string tagName);

    IxvaroExport GetOrCreateIxvaroExport(IxvaroExportDefinition definition, IxvaroExportId exportId, List<ConcreteIxvaroDocument> selectedDocuments);

    List<ConcreteIxvaroDocument> GetSelectedDocuments(IxvaroCaseId ixvaroCaseId, string tagName);

    /// <summary>
    /// The ref parameters let the method write lastPath and lastDocOrder back to the caller, so the
    /// next call can carry the position forward. includeFamily defaults to true.
    /// </summary>
    List<ConcreteIxvaroDocument> GetSelectedDocumentsBatch(
        IxvaroCaseId ixvaroCaseId,
        string tagName,
        int batchSize,
        ref string lastPath,
        ref int lastDocOrder,
        bool includeFamily = true);

    FileCounts GetDocumentCounts(IxvaroExportDefinition ixvaroExportDefinition, string tagName);
}
