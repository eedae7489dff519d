/*
 * Links an EDA case to an email-threading store kept in the case's SQL database. It reads thread
 * membership back as EdaThreadItem rows, deletes stored documents, and runs deduplication and then
 * threading. Each Get...Repository call builds a new repository, but all of them share the one
 * IDatabase made in the constructor. Public read methods first check that the threading schema
 * exists and return an empty list if it does not. PerformThreading builds a single name matcher
 * and hands it first to deduplication and then to threading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXVARO.Analytics.Common.Database;
using IXVARO.EdaData;
using IXVARO.EdaData.Inventory;
using IXVARO.Eda.Models;
using ZalsaRen.Analytics.EmailThreading.Objects;
using ZalsaRen.Analytics.EmailThreading.Processing.Deduplicating;
using ZalsaRen.Analytics.EmailThreading.Processing.Exporting;
using ZalsaRen.Analytics.EmailThreading.Processing.Ingestion;
using ZalsaRen.Analytics.EmailThreading.Processing.MessageThreader;
using ZalsaRen.Analytics.EmailThreading.Processing.MessageThreading;
using ZalsaRen.Analytics.EmailThreading.Repositories;
using VELMELIA.GenUtils.Extensions;

namespace IXVARO.Eda.Analytics
{
    internal partial class EmailThreadingProject : IEmailThreadingProject
    {
        private const int DocumentsPerBatch = 250;

        private readonly IEdaCase EdaCase;
        private readonly IDatabase _database;

        public EmailThreadingProject(IEdaCase edaCase)
        {
            EdaCase = edaCase;
            // This handle is the only database state the class holds, and every repository built
            // below wraps it.
            _database = new SqlDatabase(edaCase.Connector.GenerateConnectionString(false, 5), null, null);
        }

        private bool IsSchemaInstalled()
        {
            return ZalsaRen.Analytics.EmailThreading.Sql.SchemaManager.SchemaExists(_database);
        }

        public IList<EdaThreadItem> GetThreadItems(int inventoryId)
        {
            IList<EdaThreadItem> threadItems = new List<EdaThreadItem>();

            // Without the threading schema no thread data can exist, so the caller gets an empty
            // list rather than a query failure.
            if (!this.IsSchemaInstalled())
            {
                return threadItems;
            }

            // The repository keys documents by string, so the id is passed as text. Sorting by
            // ThreadSort makes the items come back in thread order.
            List<ThreadMember> members = this.GetThreadRepository().GetThreadMembers(new [] { inventoryId.ToString() }).OrderBy(x => x.ThreadSort).ToList();
            return BuildEdaThreadItems(members).ToList();
        }
        
        private System.Collections.Generic.IEnumerable<EdaThreadItem> BuildEdaThreadItems(IList<ThreadMember> members)
        {
            // Every DocId must parse as an int, or int.Parse throws and ends the enumeration.
            var inventoryItems = GetInventoryItems(members.Select(x => int.Parse(x.DocId)));
            foreach (ThreadMember member in members)
            {
                int docId = int.Parse(member.DocId);
                // A DocId with no inventory row yields null here; such a member is kept only when
                // it carries its own email details.
                EmailThreadingInventoryData inventoryItem = inventoryItems.GetValueOrDefault(docId);
                // Three cases produce an item: an inventory row flagged as email uses its subject,
                // sent time and sender; a ThreadEmailMember uses its own details; any other
                // inventory row becomes a non-email item with filename and creation date but no
                // sender. A member that fits none of these is skipped.
                if (inventoryItem != null && inventoryItem.IsEmail)
                {
                    yield return new EdaThreadItem(true, member, inventoryItem.Subject, inventoryItem.Sent, inventoryItem.From);
                }
                else
                {
                    if (member is ThreadEmailMember)
                    {
                        // Actually the parent email
                        var parent = (ThreadEmailMember) member;
                        yield return new EdaThreadItem(true, member, parent.Subject, parent.Sent, parent.From);
                    }
                    else if (inventoryItem != null)
                    {
                        yield return new EdaThreadItem(false, member, inventoryItem.Filename, inventoryItem.DocCreated, null);
                    }
                }
            }
        }

        private Dictionary<int, EmailThreadingInventoryData> GetInventoryItems(IEnumerable<int> ids)
        {
            // ToDictionary throws if the model returns the same Id twice, so each inventory row
            // must be distinct by Id.
            return this.EdaCase.InventoryItemModel.GetEmailThreadingInfoForInventoryItems(ids).ToDictionary(x => x.Id);
        }

        public IList<EdaThreadItem> GetThreadInformation(IEnumerable<int> inventoryIds)
        {
            IList<EdaThreadItem> threadItems = new List<EdaThreadItem>();

            if (!this.IsSchemaInstalled())
            {
                return threadItems;
            }

            var idStrings = new HashSet<string>(inventoryIds.Select(x => x.ToString()));
            // The filter drops any returned member whose DocId is not one of the requested ids.
            var threadMembers =  this.GetThreadRepository().GetThreadMembers(idStrings).Where(x => idStrings.Contains(x.DocId)).ToList();
            return BuildEdaThreadItems(threadMembers).ToList();
        }

        public IList<int> GetInventoryIdsOfThreadMembers(IEnumerable<int> inventoryIds)
        {
            if (!this.IsSchemaInstalled())
            {
                return new List<int>();
            }

            IList<string> members = this.GetThreadRepository().GetThreadMembersForDocuments(inventoryIds.Select(x => x.ToString()));
            var values = new List<int>(members.Count);
            foreach (var member in members)
            {
                // Unlike BuildEdaThreadItems, which uses int.Parse, a non-numeric member id here
                // is skipped silently.
                if (int.TryParse(member, out int value))
                {
                    values.Add(value);
                }
            }
            return values;
        }

        private void UpdateThreadingStatusAsync(IList<int> itemIds, AnalyticsStatus status, Action<int, Exception> errorLogger)
        {
            // The update runs on a background task and this method returns at once. Failures reach
            // the caller only through errorLogger.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    EdaCase.ContentItemModel.UpdateThreadingStatus(itemIds, status);
                }
                catch (Exception ex)
                {
                    try
                    {
                        // Throwing and catching here wraps the original error, so each item id is
                        // logged with the same exception carrying this message and the cause as
                        // its inner exception.
                        throw new Exception("Error updating EmailThreadStatus", ex);
                    }
                    catch (Exception e)
                    {
                        foreach (var id in itemIds)
                        {
                            errorLogger(id, e);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// This is a lazy iterator: the first batch request and the existing-id snapshot happen on
        /// the first MoveNext, not when the method is called.
        /// </summary>
        private IEnumerable<ZalsaRen.Analytics.EmailThreading.Processing.IDocumentInfo> RetrieveContents(ThreadingContentRetriever itemRetriever, CancellationToken token)
        {
            // Ask for the next batch in a thread so we don't have to wait on the database
            Func<Task<IList<ThreadingContentRecord>>> beginGetNextBatch = 
                () => Task.Factory.StartNew(() => itemRetriever.GetBatchOfContent());
            // The next batch is requested on a background task while the current one is being
            // yielded, so database reads overlap with consumption.
            var nextBatchTask = beginGetNextBatch();
            // The snapshot of stored document ids is taken once, and later batches are checked
            // against it.
            var preExistingRecords = new IXVARO.Analytics.Common.DataStructures.BitArrayIntegerCollection(this.GetExistingDocumentIds());

            IList<ThreadingContentRecord> batch;
            // Result blocks until the prefetched batch arrives. An empty batch ends the
            // enumeration.
            while ((batch = nextBatchTask.Result).Any())
            {
                // Get Next batch now
                nextBatchTask = beginGetNextBatch();

                // Documents already in the store are deleted before their new content is yielded,
                // so re-ingesting a document replaces it.
                DeletePreexistingDocuments(batch.Select(x => x.InventoryId), preExistingRecords);

                foreach (var item in batch)
                {
                    yield return new ThreadingDocumentInfo(item.InventoryId, 
                        item.FamilyPid, item.ConversationIndex, item.FileHash, item.Content);
                }
            }
        }

        private void DeletePreexistingDocuments(IEnumerable<int> records, ISet<int> preexistingDocuments)
        {
            var duplicates = records.Where(r => preexistingDocuments.Contains(r))
                .Select(r => r.ToString()).ToList();
            if (duplicates.Any())
            {
                this.GetDocumentRepository().DeleteDocuments(duplicates.ToList());
            }
        }

        public void DeleteExistingDocuments(IEnumerable<int> docIds, CancellationToken cancelToken)
        {
            // An empty input returns without building a repository.
            if (!docIds.Any())
            {
                return;
            }

            IDocumentRepository documentRepository = this.GetDocumentRepository();
            // Ids are deleted in chunks of 1000. Cancellation is checked between chunks, so chunks
            // already deleted stay deleted when it is requested.
            foreach (string[] batch in docIds.Select(i => i.ToString()).Batch(1000))
            {
                cancelToken.ThrowIfCancellationRequested();
                documentRepository.DeleteDocuments(batch);
            }
        }

        public IEnumerable<int> GetExistingDocumentIds()
        {
            // Each stored document key is converted to an int. Convert.ToInt32 throws if a key is
            // not numeric.
            return GetDocumentRepository().GetDocuments().Select(t => Convert.ToInt32(t.Item1));
        }

        /// <inheritdoc />
        public void PerformThreading(CancellationToken token)
        {
            // Deduplication runs before threading, and both use the same name matcher.
            var nameMatcher = this.MatchNames(token);
            DeDupeMessages(nameMatcher, token);
            ThreadMessages(nameMatcher, token);
        }

        private void DeDupeMessages(ZalsaRen.Analytics.EmailThreading.Processing.MessageThreader.INameMatchingEngine nameMatcher, CancellationToken cancellationToken)
        {
            var deduper = new MessageDeduplicationEngine(this.GetDedulicationManager(), this.GetMessageRepository(), nameMatcher)
            {
                CancelToken = cancellationToken
            };
            deduper.DedupeMessages();
        }

        private void ThreadMessages(ZalsaRen.Analytics.EmailThreading.Processing.MessageThreader.INameMatchingEngine nameMatcher, CancellationToken cancellationToken)
        {
            var manager = new ZalsaRen.Analytics.EmailThreading.Processing.MessageThreading.ThreadingManager(this.GetMessageRepository(), this.GetThreadRepository());
            var parentFinder = new ParentFindingEngine(nameMatcher, 0.95, 1);
            var threadingEngine = new MessageThreadingEngine(this.GetThreadRepository(), manager, parentFinder)
            {
                CancelToken = cancellationToken
            };
            // The run is labelled with the current UTC time in the round-trip "O" format.
            threadingEngine.ThreadMessages($"Result: {DateTime.UtcNow:O}");
        }

        private IMessageRepository GetMessageRepository()
        {
            return new MessageRepository(this._database);
        }

        private INameRepository GetNameRepository()
        {
            return new NameRepository(this._database);
        }

        private ZalsaRen.Analytics.EmailThreading.Processing.Ingestion.ILoadRepository GetLoadRepository()
        {
            return new LoadRepository(this._database);
        }

        private IIngestionRepository GetIngestionRepository()
        {
            return new IngestionRepository(this._database);
        }

        private ZalsaRen.Analytics.EmailThreading.Processing.MessageThreader.IThreadRepository GetThreadRepository()
        {
            // The thread repository is built on fresh message and document repositories over the
            // same shared database.
            return new ThreadRepository(this._database, this.GetMessageRepository(), this.GetDocumentRepository());
        }

        private IDocumentRepository GetDocumentRepository()
        {
            return new DocumentRepository(this._database);
        }

        private IDeduplicationManager GetDedulicationManager()
        {
            return new DeduplicationManager(this.GetMessageRepository());
        }

        private int GetInventoryItemCount()
        {
            return this.EdaCase.InventoryItemModel.GetCountOfInventoryItems();
        }
    }
}
