/*
 * Wraps a MinHash near-duplicate project for one EDA case, creating it lazily against the case's
 * SQL database and installing or upgrading the schema when needed. The lazy NdProject property is
 * the single entry point, and every public method works through it. Content is streamed into the
 * project in prefetched batches. Stale records are removed by matching numeric document ids
 * against the case's inventory. Grouping results are keyed by export id, and the threshold used
 * for each export is stored in that result set's notes.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ZalsaRen.Analytics.NearDuplicate;
using ZalsaRen.Analytics.NearDuplicate.MinHash.Repositories;
using ZalsaRen.Analytics.NearDuplicate.MinHash.Sql;
using ZalsaRen.Analytics.NearDuplicate.Project.Database;
using ZalsaRen.Analytics.NearDuplicate.Project.Database.MinHash;
using IXVARO.Analytics.Common.Database;
using IXVARO.Analytics.Common.DataStructures;
using IXVARO.Eda.Models;
using IXVARO.EdaData;
using Framework = ZalsaRen.Analytics.NearDuplicate.Framework;

namespace IXVARO.Eda.Analytics
{
    public partial class NearDuplicateProject : INearDuplicateProject
    {
        private const int DocumentsPerBatch = 250;
        /// <summary>
        /// Taken from the case properties, with a separate setting for 32-bit and 64-bit processes.
        /// </summary>
        private readonly int _maxDocumentsPerBatch;
        private readonly int _headRoomFactor;

        private static readonly IMinHashProjectFactory ProjectFactory;
        /// <summary>
        /// Static, so shared by every instance; it starts as the identity function and grows by
        /// composition in DecorateProject.
        /// </summary>
        private static Func<IMinHashProject,IMinHashProject> _decorator;

        private readonly IEdaCase _edaCase;
        private IMinHashProject _ndProject;

        /// <summary>
        /// Adds a decorator to a pipeline of decorators applied to all IMinHashProject instances created by a NearDupeProject
        /// <remarks>Decorators will run in the order which they are applied</remarks>
        /// </summary>
        /// <param name="decorator">The decorator to add</param>
        public static void DecorateProject(Func<IMinHashProject,IMinHashProject> decorator)
        {
            var originalDecorator = _decorator;
            // The previous pipeline is captured before reassignment, so each new decorator
            // receives the output of all earlier ones.
            _decorator = proj => decorator(originalDecorator(proj));
        }

        [SuppressMessage("Microsoft.Security.Cryptography", "CA5351:Do Not Use Broken Cryptographic Algorithms", Justification = "We use MD5 for hashing, which is a broken algorithm. However, the nature whereby we use the algorithm means it doesn't meet the threshold at which this is a problem.")]
        static NearDuplicateProject()
        {
            ProjectFactory = new MinHashProjectFactory(new MinHashSchemaManager());
            _decorator = x=>x;
            // Calls the framework's non-public static InitializeFramework through reflection, once
            // per AppDomain, passing the hash code of this assembly's full name.
            typeof (Framework).GetMethod("InitializeFramework", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { Assembly.GetExecutingAssembly().FullName.GetHashCode() });
        }

        internal NearDuplicateProject(IEdaCase edaCase)
        {
            if (edaCase == null)
            {
                throw new ArgumentNullException("edaCase");
            }
            _edaCase = edaCase;
            // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one.
            _maxDocumentsPerBatch = IntPtr.Size == 4 ? _edaCase.Properties.NearDupeMaxDocumentsPerBatch : _edaCase.Properties.NearDupeMaxDocumentsPerBatch64;
            _headRoomFactor = _edaCase.Properties.NearDupeHeadRoomFactor;
        }

        /// <summary>
        /// The Near Dupe (MinHash) Project.
        /// Returns null if it cannot be constructed.
        /// </summary>
        private IMinHashProject NdProject
        {
            get
            {
                if (_ndProject == null)
                {
                    // The lock is the static factory, so project creation is serialized across all
                    // cases, not just this instance.
                    lock (ProjectFactory)
                    {
                        // The barrier and second null check make this double-checked locking, so
                        // two threads racing here build only one project.
                        Thread.MemoryBarrier();
                        if (_ndProject == null)
                        {
                            _ndProject = CreateNdProject();
                            // Runs after _ndProject is assigned, so its call to NdProject returns
                            // the new project without re-entering this block.
                            SetComparisonThreshold(_edaCase.Properties.NearDupeComparisonThreshold);
                        }
                    }
                }
                return _ndProject;
            }
        }

        private IMinHashProject CreateNdProject()
        {
            var db = new SqlDatabase(_edaCase.Connector.GenerateConnectionString(), null, null);
            try
            {
                // The first attempt is inside the try so that a missing or outdated schema can be
                // repaired before retrying.
                return _decorator(ProjectFactory.Create(db, 200, 6, 0.85f));
            }
            catch (ZalsaRen.Analytics.NearDuplicate.Exceptions.SchemaNotFoundException)
            {
                InstallSchema();
            }
            catch (ZalsaRen.Analytics.NearDuplicate.Exceptions.SchemaVersionException)
            {
                MigrateSchema();
            }

            // The retry is outside the try, so if the schema is still unusable the exception
            // reaches the caller.
            return _decorator(ProjectFactory.Create(db, 200, 6, 0.85f));
        }

        public bool IsSchemaInstalled()
        {
            return ProjectFactory.SchemaIsInstalled(new SqlDatabase(_edaCase.Connector.GenerateConnectionString(), null, null));
        }

        public void InstallSchema()
        {
            ProjectFactory.InstallProject(new SqlDatabase(_edaCase.Connector.GenerateConnectionString(), null, null));
        }

        /// <summary>
        /// Should a group's similarity value not exceed the value given in this ngine, it is assigned to a new group
        /// </summary>
        /// <param name="threshold">A value between 1 and 100</param>
        public void SetComparisonThreshold(int threshold)
        {
            if (threshold < 0 || threshold > 100)
            {
                throw new ArgumentOutOfRangeException("threshold", threshold, @"Threshold should be between 1 and 100");
            }
            // The percentage is scaled to a fraction, e.g. 85 becomes 0.85f.
            NdProject.ComparisonThreshold = threshold / 100.0f;
        }

        public int MigrateSchema()
        {
            return ProjectFactory.UpgradeSchema(new SqlDatabase(_edaCase.Connector.GenerateConnectionString(), null, null));
        }

        public int DeleteMissingDocuments()
        {
            // Only items with nonzero content size count as present, so records for emptied items
            // are also treated as orphaned.
            var polarisInventoryItems = _edaCase.ContentItemModel.GetInventoryIdsOfItemsWithNonzeroContentSize();
            var inventoryItems = new HashSet<int>(polarisInventoryItems);
            // Ids that fail to parse come back as -1 and are excluded by the > 0 test; e.g. ids
            // "12", "abc", "40" with inventory {12} delete only "40" and return 1.
            var orphanedIds = GetPolarisIds()
                .Select(i => new {i, intId = i.Item1})
                .Where(a => a.intId > 0 && !inventoryItems.Contains(a.intId))
                .Select(a => a.i.Item2)
                .ToList();

            if (orphanedIds.Any())
            {
                NdProject.DeleteDocuments(orphanedIds);
            }

            return orphanedIds.Count;
        }

        /// <summary>
        /// Yield the Polaris Ids from each near dupe record in the project
        /// </summary>
        /// <returns>A collection of Tuples of {Polaris Id, Document Id}, where Polaris Id is extracted from the Document Id</returns>
        private IEnumerable<Tuple<int, string>> GetPolarisIds()
        {
            // AsParallel does not preserve the order of the project's ids, so callers should not
            // rely on it.
            return NdProject.GetDocumentIds().AsParallel().Select(x =>
            {
                int val;
                if (!Int32.TryParse(x, out val))
                {
                    val = -1;
                }
                return Tuple.Create(val, x);
            });
        }

        /// <summary>
        /// Retrieve the contents of documents so that that can be either added or updated
        /// </summary>
        /// <param name="itemRetriever">Object that wraps a repository dealing with getting file contents from Polaris</param>
        /// <param name="stripper">The utility used to strip excluded contend from documents</param>
        /// <param name="token">The cancellation token</param>
        /// <returns></returns>
        private IEnumerable<IDocumentInfo> RetrieveContents(NearDupeContentRetriever itemRetriever, ExcludedContentStripper stripper, CancellationToken token)
        {
            // Each call starts fetching the next batch on a pool thread; the token cancels the
            // fetch only if it has not started yet.
            Func<Task<IList<DocumentInfo>>> beginGetNextBatch = () => Task.Factory.StartNew(() => itemRetriever.GetBatchOfContent(stripper), token);
            var nextBatchTask = beginGetNextBatch();
            //This will contain a list of which items have already been processed into
            //the near dupe project so that we don't unnecessarily rebuild the matrix
            //for them.
            var preExistingRecords = new BitArrayIntegerCollection(GetPolarisIds().Select(x => x.Item1));
            IList<DocumentInfo> contents;
            // Result blocks until the prefetch completes, and the loop ends on the first empty
            // batch; a failed fetch surfaces here wrapped in an AggregateException.
            while ((contents = nextBatchTask.Result).Any())
            {
                // The following batch is requested before this one is processed, so retrieval
                // overlaps with the caller's consumption.
                nextBatchTask = beginGetNextBatch();
                // Old records for these documents are deleted so they can be re-added with fresh
                // content; Convert.ToInt32 throws if a DocumentId is not numeric.
                DeletePreexistingDocuments(contents.Select(x => Convert.ToInt32(x.DocumentId)), preExistingRecords);
                foreach (var item in contents)
                {
                    yield return item;
                }
            }
        }

        private void UpdateNearDupeStatusAsync(IEnumerable<int> itemIds,
                                                     AnalyticsStatus status, EventHandler<IXVARO.Analytics.Common.EventArgs<IngestionException>> errorCallback)
        {
            // Fire-and-forget: the caller does not wait, and failures are reported only through
            // errorCallback, which runs on the task's thread.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    _edaCase.ContentItemModel.UpdateNearDupeStatus(itemIds, status);

                }
                catch (Exception e)
                {
                    foreach (var id in itemIds)
                    {
                        try
                        {
                            // Thrown and caught so that each per-item exception has a stack trace;
                            // every id in the failed batch gets its own callback.
                            throw new IngestionException(id.ToString(), "Error updating NearDupeStatus", e);
                        }
                        catch (IngestionException ex)
                        {
                            errorCallback(this, new IXVARO.Analytics.Common.EventArgs<IngestionException>(ex));
                        }
                    }
                }
            });
        }

        public void CompareDocuments(CancellationToken token, EventHandler<ProcessingErrorEventArgs> indexErrorCallback)
        {
            var indexEngine = NdProject.CreateIndexEngine();
            // The handler is attached before indexing starts so errors from the first document are
            // reported.
            indexEngine.IndexError += indexErrorCallback;
            // ReSharper disable once RedundantArgumentDefaultValue
            indexEngine.Index(token); 
        }

        public void GroupDocuments(int exportId, IEnumerable<int> exportItems, int threshold, CancellationToken token)
        {
            var strExportId = exportId.ToString();
            // Only records the threshold in the result set notes; the project's
            // ComparisonThreshold is not changed here, and GetNearDupeThreshold reads the value
            // back.
            LogComparisonThreshold(strExportId, threshold);
            // ReSharper disable once RedundantArgumentDefaultValue
            NdProject.CreateGroupEngine().GroupDocuments(exportId.ToString(), exportItems.Select(x => x.ToString()), token);
        }

        private void LogComparisonThreshold(string exportIdString, int threshold)
        {
            int resultSetId;
            var repo = NdProject.GroupRepository;
            // Gets or creates the result set keyed by the export id string, so repeated exports
            // overwrite the notes.
            if (!repo.TryGetResultSetId(exportIdString, out resultSetId))
            {
                resultSetId = repo.CreateResultSet(exportIdString);
            }

            repo.SetNotesForResultSet(resultSetId, threshold.ToString());
        }


        /// <summary>
        /// Delete any records from records that also exist in preexistingDocuments.
        /// </summary>
        /// <param name="records"><see cref="IEnumerable{T}"/> of Polaris ids</param>
        /// <param name="preexistingDocuments"><see cref="ISet{T}"/> of Polaris ids which represent documents that already exist in the near dupe project</param>
        private void DeletePreexistingDocuments(IEnumerable<int> records, ISet<int> preexistingDocuments)
        {
            // Ids are converted to strings to match the document id format used in the project.
            var ids = records.Where(r => preexistingDocuments.Contains(r)).Select(r => r.ToString()).ToList();
            if (ids.Any())
            {
                NdProject.DeleteDocuments(ids.ToList());
            }
        }

        /// <summary>
        /// Immutable pair of inventory id and similarity returned by GetSimilarItems.
        /// </summary>
        public struct SimilarityRecord
        {
            private readonly int _inventoryId;
            private readonly float _similarity;

            public SimilarityRecord(int inventoryId, float similarity)
            {
                _inventoryId = inventoryId;
                _similarity = similarity;
            }

            public int InventoryId
            {
                get { return _inventoryId; }
            }

            public float Similarity
            {
                get { return _similarity; }
            }
        }

        public IList<SimilarityRecord> GetSimilarItems(int inventoryId)
        {
            if (NdProject == null)
            {
                return new List<SimilarityRecord>();
            }
            // Drops results whose id is not an integer and the queried item itself, then orders
            // the rest by highest similarity first.
            return NdProject.SimilarityRepository.GetSimilarDocuments(inventoryId.ToString())
                            .Select(s => new {s, invId = NullableTryParse(s.Id)})
                            .Where(a => a.invId.HasValue && a.invId.Value != inventoryId).OrderByDescending(a => a.s.Similarity)
                            .Select(a => new SimilarityRecord(a.invId.Value, a.s.Similarity))
                            .ToList();
        }
        
        public bool HasSimilarDocuments(int inventoryId)
        {
            if (NdProject == null)
            {
                return false;
            }
            return NdProject.SimilarityRepository.HasSimilarDocuments(inventoryId.ToString());
        }

        public bool GetIsUpToDate()
        {
            // Any unprocessed content makes the project out of date, so the repository is only
            // queried when the content model is clean.
            if (_edaCase.ContentItemModel.AnyItemsWithContentUnprocessedForNearDup())
            {
                return false;
            }
            return NdProject != null && NdProject.SimilarityRepository.GetIsUpToDate();
        }

        public int? GetNearDupeThreshold(int exportId)
        {
            var repo = NdProject.GroupRepository;
            int resultSetId;
            if (!repo.TryGetResultSetId(exportId.ToString(), out resultSetId))
            {
                return null;
            }
            int result;
            // Returns null both when no result set exists for the export and when its notes do not
            // hold an integer.
            if (int.TryParse(repo.GetNotesForResultSet(resultSetId), out result))
            {
                return result;
            }
            return null;
        }

        public void ResetNearDupeStatus()
        {
            _edaCase.ContentItemModel.UpdateNearDupeStatus(null, AnalyticsStatus.NotProcessed);
        }

        public IList<NearDupeGroupItem> GetGroupAssignments(int exportId, List<int> docIds)
        {
            int resultSetId;
            if (!NdProject.GroupRepository.TryGetResultSetId(exportId.ToString(), out resultSetId))
            {
                // An export that was never grouped yields an empty list rather than an error.
                return new List<NearDupeGroupItem>();
            }

            // int.Parse throws if a returned document key or family master is not numeric;
            // similarity is converted to a 0–100 byte score.
            return NdProject.GroupRepository.GetDocumentLevelResults(resultSetId, docIds.Select(x => x.ToString()))
                         .Select(r => new {r, id = int.Parse(r.Key)})
                         .Select(a => new {a, group = a.r.Value.ClusterMaster})
                         .Select(a => new {a, master = int.Parse(a.a.r.Value.FamilyMaster)})
                         .Select(a => new {a, similarity = FloatScoreToByteScore(a.a.a.r.Value.Similarity)})
                         .Select(a => new NearDupeGroupItem(a.a.a.a.id, a.a.a.group, a.a.master, a.similarity)).ToList();
        }

        public static byte FloatScoreToByteScore(float similarity)
        {
            // Truncates rather than rounds, e.g. 0.856 gives 85.6 and then 85, while 0.999 gives
            // 99.
            return (byte)Math.Floor(similarity*100d);
        }

        private static int? NullableTryParse(string val)
        {
            int result;
            if (int.TryParse(val, out result))
            {
                return result;
            }
            return null;
        }
    }
}
