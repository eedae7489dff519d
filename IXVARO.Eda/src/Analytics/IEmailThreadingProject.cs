/*
 * Contract for an email threading store: ingest new documents, delete documents by id, run
 * threading, then query thread items by inventory id. IngestNewDocuments returns a count and
 * reports each failure to errorLogger as an int paired with an exception.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using IXVARO.Eda.Analytics;

namespace IXVARO.Eda.Analytics
{
    public interface IEmailThreadingProject
    {
        bool IsThreadingUpToDate();

        IList<int> GetInventoryIdsOfThreadMembers(IEnumerable<int> inventoryIds);

        IList<EdaThreadItem> GetThreadInformation(IEnumerable<int> inventoryIds);

        int IngestNewDocuments(CancellationToken cancellationToken, Action<int, Exception> errorLogger);

        void DeleteExistingDocuments(IEnumerable<int> docIds, CancellationToken cancelToken);

        IEnumerable<int> GetExistingDocumentIds();

        void PerformThreading(CancellationToken token);

        IList<EdaThreadItem> GetThreadItems(int inventoryId);
    }
}
