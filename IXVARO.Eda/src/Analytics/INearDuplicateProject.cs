/*
 * Contract for near-duplicate analysis in a case: installing and migrating the schema, ingesting
 * documents, comparing them, then grouping an export's items at a threshold and reading back group
 * assignments or similar items per inventory id. Ingestion and comparison take a cancellation
 * token and report errors through event handlers rather than return values.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using IXVARO.Analytics.Common;
using ZalsaRen.Analytics.NearDuplicate;

namespace IXVARO.Eda.Analytics
{
    public interface INearDuplicateProject
    {
        void GroupDocuments(int exportId, IEnumerable<int> exportItems, int threshold, CancellationToken token);
        bool IsSchemaInstalled();
        void InstallSchema();
        void SetComparisonThreshold(int threshold);
        void ResetIndexing();
        int MigrateSchema();
        int IngestNewDocuments(CancellationToken token, EventHandler<EventArgs<IngestionException>> errorCallback);
        void CompareDocuments(CancellationToken token, EventHandler<ProcessingErrorEventArgs> indexErrorCallback);
        void ResetNearDupeStatus();
        IList<NearDupeGroupItem> GetGroupAssignments(int exportId, List<int> docIds);
        int DeleteMissingDocuments();
        bool HasSimilarDocuments(int inventoryId);
        IList<NearDuplicateProject.SimilarityRecord> GetSimilarItems(int inventoryId);
        bool GetIsUpToDate();
        int? GetNearDupeThreshold(int exportId);
    }
}
