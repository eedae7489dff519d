/*
 * Holds one SQL-backed near-duplicate project: repositories over the same database, plus the hash
 * method and three comparison settings cached from the settings repository. Initialize must run
 * before the cached values are read, since the fields start at their type defaults;
 * SqlProjectFactory does this on creation. SetThresholds writes new values through to the settings
 * repository and raises NeedsReindex for certain changes. CreateIndexEngine refuses to run until
 * ResetIndexing clears that flag. The remaining members create ingesters and engines or pass calls
 * straight through to a repository.
 */
using System;
using System.Collections.Generic;
using System.Data;

using IXVARO.Analytics.Common.Database;
using ZalsaRen.Analytics.NearDuplicate.Exceptions;
using ZalsaRen.Analytics.NearDuplicate.Grouping;

using Microsoft.SqlServer.Server;

namespace ZalsaRen.Analytics.NearDuplicate.Project.Database
{
    public class SqlProject : IPolarisProject
    {
        private readonly ISettingsRepository _settingsRepository;
        private readonly IGroupingRepository _groupingRepository;
        private readonly IIngestionRepository _ingestionRepository;
        private readonly IIndexingRepository _indexingRepository;
        private readonly IDeletionRepository _deletionRepository;
        private readonly IExportRepository _exportRepository;
        private readonly ISimilarityRepository _similarityRepository;

        /// <summary>
        /// Cached copies of stored settings. They hold type defaults until Initialize runs, and
        /// afterwards change only through SetHashMethod and SetThresholds.
        /// </summary>
        private HashType _hashMethod;
        private byte _clusterThreshold;
        private byte _familyThreshold;
        private int _maximumSizeForPreciseComparison;

        internal SqlProject(
            ISettingsRepository settingsRepository,
            IIngestionRepository ingestionRepository,
            IIndexingRepository indexingRepository,
            IGroupingRepository groupingRepository,
            IDeletionRepository deletionRepository,
            IExportRepository exportRepository,
            ISimilarityRepository _similarityRepository
        )
        {
            // Set before the argument checks. Only SetThresholds raises this flag, and
            // ResetIndexing clears it.
            NeedsReindex = false;

            if (settingsRepository == null)
                throw new ArgumentNullException(nameof(settingsRepository));
            if (groupingRepository == null)
                throw new ArgumentNullException(nameof(groupingRepository));
            if (exportRepository == null)
                throw new ArgumentNullException(nameof(exportRepository));
            if (_similarityRepository == null)
                throw new ArgumentNullException(nameof(_similarityRepository));
            if (ingestionRepository == null)
                throw new ArgumentNullException(nameof(ingestionRepository));
            if (indexingRepository == null)
                throw new ArgumentNullException(nameof(indexingRepository));

            _settingsRepository = settingsRepository;
            _groupingRepository = groupingRepository;
            _deletionRepository = deletionRepository;
            _exportRepository = exportRepository;
            // The parameter shares the field's name, so this. is needed to assign the field rather
            // than assigning the parameter to itself.
            this._similarityRepository = _similarityRepository;
            _ingestionRepository = ingestionRepository;
            _indexingRepository = indexingRepository;

            // AutoSelect leaves the engine choice to CreateIndexEngine.
            IndexEngineType = IndexEngineType.AutoSelect;
        }

        public HashType HashMethod => _hashMethod;

        public ISettingsRepository SettingsRepository => _settingsRepository;

        public IIngestionRepository IngestionRepository => _ingestionRepository;

        public IIndexingRepository IndexingRepository => _indexingRepository;

        public IGroupingRepository GroupingRepository => _groupingRepository;

        public IDeletionRepository DeletionRepository => _deletionRepository;

        public IExportRepository ExportRepository => _exportRepository;

        public ISimilarityRepository SimilarityRepository => _similarityRepository;

        /// <summary>
        /// Documents that are within this cluster proximity value will form clusters with other similar 
        /// documents
        /// </summary>
        public byte ClusterThreshold => _clusterThreshold;

        /// <summary>
        /// Documents that are within this family proximity value will form families with other similar 
        /// documents
        /// </summary>
        public byte FamilyThreshold => _familyThreshold;

        /// <summary>
        /// Documents that are smaller than this size will be compared character-for-character using a slower
        /// algorithm; this should only affect the clustering score and not the document ordering
        /// </summary>
        public int MaximumSizeForPreciseComparison => _maximumSizeForPreciseComparison;

        public IndexEngineType IndexEngineType { get; set; }

        public bool NeedsReindex { get; private set; }

        /// <summary>
        /// Loads Settings, after a full repository is created
        /// </summary>
        internal void Initialize()
        {
            // Load settings values
            _hashMethod = _settingsRepository.GetHashMethod();
            // Unparsable stored values arrive as the repository's fallbacks: 255 for both
            // thresholds and -1 for the size limit.
            _clusterThreshold = _settingsRepository.GetClusterThreshold();
            _familyThreshold = _settingsRepository.GetFamilyThreshold();
            _maximumSizeForPreciseComparison = _settingsRepository.GetMaximumSizeForPreciseComparison();
        }

        /// <summary>
        /// Column layouts for single-column SqlDataRecord rows, the row type used to stream
        /// table-valued parameters; every record built below shares these layouts.
        /// </summary>
        private static readonly SqlMetaData[] IntMetaData =
        {
            new SqlMetaData("@id", SqlDbType.Int)
        };

        private static readonly SqlMetaData[] DocIdMetaData =
        {
            new SqlMetaData("@docid", SqlDbType.NVarChar, 100)
        };

        public static SqlDataRecord ToSqlDataRecord(int arg)
        {
            var data = new SqlDataRecord(IntMetaData);

            data.SetInt32(0, arg);

            return data;
        }

        /// <summary>
        /// Doc ids go into an NVarChar(100) column.
        /// </summary>
        internal static SqlDataRecord ToSqlDataRecord(string docid)
        {
            var data = new SqlDataRecord(DocIdMetaData);

            data.SetString(0, docid);

            return data;
        }

        /// <summary>
        /// Manually set the hash method used for ingestion
        /// </summary>
        internal void SetHashMethod(HashType hashType)
        {
            // The value is stored before the cached field changes, so a failed write leaves the
            // cached value untouched.
            _settingsRepository.SetHashMethod(hashType);
            _hashMethod = hashType;
        }

        public bool SetThresholds(
            byte? clusterThreshold = null,
            byte? familyThreshold = null,
            int? maximumSizeForPreciseComparison = null
        )
        {
            if (clusterThreshold != null)
            {
                // Lowering a threshold sets the flag and raising it does not: moving the cluster
                // threshold from 70 to 60 requires a reindex, while 70 to 80 does not. The flag is
                // OR-ed, so once set it stays set until ResetIndexing.
                NeedsReindex |= _clusterThreshold > clusterThreshold;

                // The repository throws for values over 100, which leaves the cached threshold
                // unchanged even if the flag above was already raised.
                _settingsRepository.SetClusterThreshold((byte) clusterThreshold);
                _clusterThreshold = (byte) clusterThreshold;
            }
            if (familyThreshold != null)
            {
                NeedsReindex |= _familyThreshold > familyThreshold;

                _settingsRepository.SetFamilyThreshold((byte) familyThreshold);
                _familyThreshold = (byte) familyThreshold;
            }
            if (maximumSizeForPreciseComparison != null)
            {
                // Raising the size limit or setting any negative value sets the flag: 500 to 1000
                // or 500 to -1 requires a reindex, while 1000 to 500 does not.
                NeedsReindex |= _maximumSizeForPreciseComparison < maximumSizeForPreciseComparison ||
                                (int) maximumSizeForPreciseComparison < 0;

                _settingsRepository.SetMaximumSizeForPreciseComparison((int) maximumSizeForPreciseComparison);
                _maximumSizeForPreciseComparison = (int) maximumSizeForPreciseComparison;
            }

            // Returns the accumulated flag, which can still be true from an earlier call even when
            // this call changed nothing that needs a reindex.
            return NeedsReindex;
        }

        public IIndexEngine CreateIndexEngine()
        {
            // Indexing is refused while a pending threshold change calls for a reindex;
            // ResetIndexing clears the flag.
            if (NeedsReindex)
                throw new InvalidOperationException(
                    "ND Index must be reset before indexing can occur"
                );

            var indexType = IndexEngineType;

            // IndexController resolves AutoSelect on each call. The switch below accepts only
            // Standard and Expanded, so any other resolved value throws.
            if (indexType == IndexEngineType.AutoSelect)
                indexType = IndexController.AutoSelectEngineType();

            // The controller receives the cached thresholds and size limit, so it uses any values
            // set through SetThresholds before this call.
            var indexController = new IndexController(
                _indexingRepository,
                ClusterThreshold,
                FamilyThreshold,
                MaximumSizeForPreciseComparison
            );

            switch (indexType)
            {
                case IndexEngineType.Standard:
                    return new StandardIndexEngine(indexController);

                case IndexEngineType.Expanded:
                    return new ExpandedIndexEngine(indexController);

                default:
                    throw new InvalidOperationException("Invalid index engine type specified");
            }
        }

        public GroupingEngine CreateGroupingEngine(
            byte clusterThreshold,
            byte familyThreshold,
            string exportName,
            int? basedOn
        )
        {
            // Uses the thresholds passed in, not the cached project settings.
            return new GroupingEngine(GroupingRepository, clusterThreshold, familyThreshold, exportName, basedOn);
        }

        public IIngester CreateIngester()
        {
            // Uses the cached hash method, which Initialize or SetHashMethod must have set; the
            // two numeric arguments are fixed.
            return new Ingester(
                _ingestionRepository,
                HashMethod,
                10000000,
                2500
            );
        }

        public int CountWorkUnits()
        {
            return _indexingRepository.CountWorkUnits();
        }

        public int CountCompletedWorkUnits()
        {
            return _indexingRepository.CountCompletedWorkUnits();
        }

        /// <summary>
        /// Clears complete and in-process work
        /// </summary>
        public void ResetIndexing()
        {
            // The flag is cleared only after the repository reset returns, so a failed reset keeps
            // indexing blocked.
            _indexingRepository.ResetIndexing();
            NeedsReindex = false;
        }

        public void DeleteDocuments(List<string> docIds)
        {
            // The whole list goes in one call, with no batching and no orphan cleanup.
            _deletionRepository.DeleteDocuments(docIds);
        }

        public int GetMostRecentResultSet()
        {
            return _exportRepository.GetMostRecentResultSet();
        }

        public IEnumerable<Hash> GetHashesForExport(int statId)
        {
            return _exportRepository.GetHashesForExport(statId);
        }

        public IEnumerable<KeyValuePair<string, ExportResult>> GetExportResultsByDocId(int value)
        {
            return _exportRepository.GetExportResultsByDocId(value);
        }

        public IEnumerable<string> GetDocumentIds()
        {
            return _ingestionRepository.GetDocumentIds();
        }

        public bool IsGroupingRequired()
        {
            return _groupingRepository.IsGroupingRequired();
        }
    }
}
