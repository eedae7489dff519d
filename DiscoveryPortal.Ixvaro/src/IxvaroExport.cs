/*
 * Holds one export's settings, file counters and progress. DocumentIds lists the documents to
 * export, and GetBatch and GetDocIds read it while skipping any ids the caller passes in.
 * MarkDocumentsAsExported and the two ResetExportedDocuments overloads add to or remove from
 * CompletedDocumentIds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DiscoveryPortal.Ixvaro;

[Serializable()]
public sealed record IxvaroExport
{
    public List<IxvaroDocumentId> CompletedDocumentIds;

    public List<IxvaroDocumentId> DocumentIds;

    public IList<IxvaroExportableDocument> ExportableDocuments;

    /// <summary>
    /// Counts ExportableDocuments, not DocumentIds, so it reads 0 until exportable entries are
    /// added.
    /// </summary>
    public int Documents => ExportableDocuments.Count;

    public string ExportDirectory { get; set; }

    public IxvaroExportId ExportId { get; init; }

    public int FileCount => ImageFileCount + NativeFileCount + TextFileCount;

    public int ImageFileCount { get; set; }

    public bool IncludeImages { get; init; }

    public bool IncludeNatives { get; init; }

    public string IncludeRecordsForTaggedDocumentsTag { get; init; }

    public bool IncludeTextFiles { get; init; }

    public int MetadataCount { get; set; }

    public string Name { get; init; }

    public int NativeFileCount { get; set; }

    public string SelectedTagName { get; init; }

    public ExportState State { get; set; }

    public int TextFileCount { get; set; }

    public IReadOnlyCollection<TextPriority> TextPriorities { get; init; }


    public IxvaroExport()
    {
        CompletedDocumentIds = [];
        DocumentIds = [];
        ExportableDocuments = [];
    }

    /// <summary>
    /// Keeps the order of DocumentIds; for example ids [a, b, c, d], ignoredIds {b} and batchSize 2
    /// give [a, c], and a batchSize of zero or less gives an empty list.
    /// </summary>
    public IList<IxvaroDocumentId> GetBatch(int batchSize, IReadOnlyCollection<IxvaroDocumentId> ignoredIds)
    {
        return DocumentIds
            .Where(d => !ignoredIds.Contains(d))
            .Take(batchSize)
            .ToList();
    }

    public IList<IxvaroDocumentId> GetDocIds(IReadOnlyCollection<IxvaroDocumentId> ignoredIds)
    {
        return DocumentIds
            .Where(d => !ignoredIds.Contains(d))
            .ToList();
    }

    public void MarkDocumentsAsExported(IEnumerable<IxvaroDocumentId> exportedDocumentIds)
    {
        // Skips ids already present, so marking the same id twice leaves one entry.
        foreach (IxvaroDocumentId exportedDocumentId in exportedDocumentIds)
            if (!CompletedDocumentIds.Contains(exportedDocumentId))
                CompletedDocumentIds.Add(exportedDocumentId);
    }

    public void ResetExportedDocuments()
    {
        // Assigns a new list rather than clearing the old one, so a reference to the old list
        // taken earlier keeps its contents.
        CompletedDocumentIds = [];
    }

    public void ResetExportedDocuments(IEnumerable<IxvaroDocumentId> idsToReset)
    {
        foreach (IxvaroDocumentId id in idsToReset)
            if (CompletedDocumentIds.Contains(id))
                CompletedDocumentIds.Remove(id);
    }
}
