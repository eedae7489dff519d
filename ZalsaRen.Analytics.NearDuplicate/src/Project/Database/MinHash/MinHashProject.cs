/*
 * Builds the MinHash near-duplicate pipeline from four repositories and three tuning values.
 * Fingerprint size and shingle size go into every comparison engine, and the comparison threshold
 * goes into the index engine and its dispatcher. Each Create method returns a newly built object
 * on every call, so each comparison engine gets its own cleaner, shingle generator and Murmur3
 * hasher. Later changes to ComparisonThreshold or IngestionBatchSize reach only engines created
 * after the change. Deletion runs in batches followed by one orphan cleanup, and document ids come
 * straight from the ingestion repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IXVARO.Analytics.Common.Database;
using IXVARO.Analytics.Common.ExtensionMethods;
using IXVARO.Analytics.Common.TextProcessing.Cleaning;
using ZalsaRen.Analytics.NearDuplicate.MinHash.Algorithm;
using ZalsaRen.Analytics.NearDuplicate.MinHash.Processing;
using ZalsaRen.Analytics.NearDuplicate.MinHash.Repositories;

namespace ZalsaRen.Analytics.NearDuplicate.Project.Database.MinHash
{
    public class MinHashProject : IMinHashProject
    {
        private readonly IIngestionRepository _ingestionRepository;
        private readonly IDeletionRepository _deletionRepository;
        private readonly ISimilarityRepository _similarityRepository;
        private readonly IMinHashGroupRepository _groupRepository;

        private readonly int _fingerprintSize;
        private readonly int _shingleSize;

        /// <summary>
        /// Not readonly because ComparisonThreshold can change it, and only engines and dispatchers
        /// created after the change pick up the new value.
        /// </summary>
        private float _comparisonThreshold;

        internal MinHashProject(
            IIngestionRepository ingestionRepository,
            IDeletionRepository deletionRepository,
            IMinHashIndexingRepository similarityRepository,
            IMinHashGroupRepository groupRepository,
            int fingerprintSize,
            int shingleSize,
            float comparisonThreshold
        )
        {
            if (ingestionRepository == null)
                throw new ArgumentNullException(nameof(ingestionRepository));
            if (deletionRepository == null)
                throw new ArgumentNullException(nameof(deletionRepository));
            if (similarityRepository == null)
                throw new ArgumentNullException(nameof(similarityRepository));
            if (groupRepository == null)
                throw new ArgumentNullException(nameof(groupRepository));

            _ingestionRepository = ingestionRepository;
            _deletionRepository = deletionRepository;
            _similarityRepository = similarityRepository;
            _groupRepository = groupRepository;

            _fingerprintSize = fingerprintSize;
            _shingleSize = shingleSize;
            _comparisonThreshold = comparisonThreshold;

            // Default ingestion batch size; CreateIngester reads the property at call time, so set
            // it before creating an ingester.
            IngestionBatchSize = 1000;
        }

        public float ComparisonThreshold
        {
            get => _comparisonThreshold;
            set => _comparisonThreshold = value;
        }

        public int IngestionBatchSize { get; set; }

        public IIngestionRepository IngestionRepository => _ingestionRepository;
        
        public ISimilarityRepository SimilarityRepository => _similarityRepository;

        public IMinHashGroupRepository GroupRepository => _groupRepository;


        public IIngester CreateIngester()
        {
            return new MinHashIngester(
                _ingestionRepository,
                CreateComparisonEngine(),
                (IMinHashIndexingRepository) SimilarityRepository,
                IngestionBatchSize
            );
        }

        /// <summary>
        /// Each call makes a new comparison engine from a new cleaner, a character-gram shingle
        /// generator of _shingleSize, a Murmur3 hasher and _fingerprintSize, so the ingester and
        /// the index engine each get their own instance.
        /// </summary>
        private MinHashComparison CreateComparisonEngine()
        {
            return new MinHashComparison(
                CreateTextCleaner(),
                CreateSegmenter(),
                new Murmur3(),
                _fingerprintSize
            );
        }

        public IShingleGenerator CreateSegmenter()
        {
            return new CharacterGramShingleGenerator(_shingleSize);
        }

        public SerialTextCleaner CreateTextCleaner()
        {
            // The three cleaning steps are passed in this order: normalization, lower-casing, then
            // stripping non-word characters.
            return new SerialTextCleaner(
                new TextNormalizer(),
                new LowerCaser(),
                new NonWordCharacterStripper()
            );
        }

        public IIndexEngine CreateIndexEngine()
        {
            // CreateDispatcher reads _comparisonThreshold within the same call, so the engine and
            // its dispatcher share one threshold value.
            return new MinHashIndexEngine(CreateComparisonEngine(), CreateDispatcher(), _comparisonThreshold);
        }

        public IWorkDispatcher CreateDispatcher()
        {
            return new BySizeWorkDispatcher((IMinHashIndexingRepository) SimilarityRepository, _comparisonThreshold);
        }

        public IMinHashGroupEngine CreateGroupEngine()
        {
            return new MinHashGroupEngine(
                _groupRepository,
                _similarityRepository
            );
        }

        public void DeleteDocuments(List<string> docIds)
        {
            // Deletes in groups of up to 5000 ids; orphan cleanup runs once, after every batch has
            // gone through.
            foreach (var batch in docIds.Batch(5000))
                _deletionRepository.DeleteDocuments(batch.ToList());

            _deletionRepository.DeleteOrphanData();
        }

        public IEnumerable<string> GetDocumentIds()
        {
            return _ingestionRepository.GetDocumentIds();
        }
    }
}
