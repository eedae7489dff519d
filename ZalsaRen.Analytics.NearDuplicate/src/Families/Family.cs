/*
 * Models a candidate family of near-duplicate documents scored through a shared SimilarityCache,
 * with three memoized values: the documents that could be master, the chosen master and a weight.
 * The nested DocumentCollection clears all three before any insert, remove, set or clear, so they
 * are recomputed from the current documents on the next read. Unless a positive mandatory master
 * is fixed, a document can be master only if the cache relates it to every other document.
 * CanMerge tests whether two families may combine, Join builds the combined family, and equality
 * compares the cache instance and the set of documents.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Diagnostics;
using ZalsaRen.Analytics.NearDuplicate.Grouping;


namespace ZalsaRen.Analytics.NearDuplicate.Families
{
    internal class Family
    {
        internal class DocumentCollection : Collection<int>
        {
            private Family _parent;

            internal void AddRange(IEnumerable<int> docs)
            {
                foreach (var doc in docs)
                {
                    Add(doc);
                }
            }

            /// <summary>
            /// Each mutation resets the parent's memos before it changes the list.
            /// </summary>
            protected override void InsertItem(int index, int item)
            {
                resetParent();
                base.InsertItem(index, item);
            }

            protected override void RemoveItem(int index)
            {
                resetParent();
                base.RemoveItem(index);
            }

            protected override void SetItem(int index, int item)
            {
                resetParent();
                base.SetItem(index, item);
            }

            protected override void ClearItems()
            {
                resetParent();
                base.ClearItems();
            }

            private void resetParent()
            {
                _parent._resetMemoizedData();
            }

            public DocumentCollection(Family parent)
            {
                _parent = parent;
            }

            /// <summary>
            /// Compares as sets: the result is true when obj holds exactly the distinct documents
            /// of this collection, each once and in any order.
            /// </summary>
            internal bool Equals(DocumentCollection obj)
            {
                var tmp = new HashSet<int>(this);
                foreach (int doc in obj)
                {
                    if (!tmp.Remove(doc))
                    {
                        return false;
                    }
                }

                return tmp.Count == 0;
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (this == obj)
                {
                    return true;
                }

                if (obj.GetType() != typeof(DocumentCollection))
                {
                    return false;
                }

                return Equals((DocumentCollection) obj);
            }

            /// <summary>
            /// Sorting first makes the hash independent of order, to match Equals: {3,1} sorts to
            /// 1,3, which gives (0 &lt;&lt; 8) ^ 1 = 1 and then (1 &lt;&lt; 8) ^ 3 = 259.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = 0;
                foreach (int x in this.OrderBy(x => x))
                {
                    hash = (hash << 8) ^ x;
                }

                return hash;
            }
        }

        private readonly SimilarityCache _similarities;
        internal DocumentCollection Documents { get; private set; }
        
        /// <summary>
        /// Asks the cache for the relationships among the current documents on each read.
        /// </summary>
        internal IEnumerable<Similarity> Relationships => _similarities.GetRelationshipsAmongDocuments(Documents);

        /// <summary>
        /// A positive value fixes the master and -1 means none; every check uses &gt; 0, so a zero
        /// or negative id never acts as mandatory.
        /// </summary>
        private readonly int _mandatoryMasterDocument;

#nullable enable
        private int[]? _possibleMasters;
        /// <summary>
        /// Computed once into an array and cached until a document change resets it to null.
        /// </summary>
        internal IEnumerable<int> PossibleMasters => _possibleMasters ?? (_possibleMasters = GetPossibleMasters().ToArray());

        /// <summary>
        /// -1 marks the master as not yet computed; a family with no candidate also yields -1, so
        /// that case is recomputed on every read.
        /// </summary>
        private int _masterDoc = -1;
        internal int MasterDocument
        {
            get
            {
                if (_masterDoc == -1)
                {
                    _masterDoc = GetMasterDocument();
                }

                return _masterDoc;
            }
        }

        internal int MandatoryMasterDocument => _mandatoryMasterDocument;
        internal bool IsValid => PossibleMasters.Any();

#nullable restore
        private uint _weight;

        /// <summary>
        /// Gets the score representation of this family.
        /// </summary>
        internal uint Weight
        {
            get
            {
                // 0 also serves as the not-computed mark, so a true weight of 0 is recomputed on
                // each read. Squaring favours strong links: scores 90 and 80 give 8100 + 6400 =
                // 14500.
                if (_weight == 0u)
                {
                    _weight = 0;
                    foreach (var similarity in _similarities.GetRelationshipsAmongDocuments(Documents))
                    {
                        uint score = similarity.Score;
                        _weight += score * score;
                    }
                }

                return _weight;
            }
        }
        #region Constructors
        internal Family(SimilarityCache cache) : this(cache, null, -1)
        {
        }

        // Must make deep copy of
        // the docs list not to pass by reference
        internal Family(Family fam) : this(fam._similarities, fam.Documents, fam._mandatoryMasterDocument)
        {
        }

        /// <summary>
        /// A single-document family gets its own new SimilarityCache, so Equals and CanMerge, which
        /// compare cache instances, never match it with another family.
        /// </summary>
        internal Family(int aDoc) : this(new SimilarityCache(), new[] {aDoc}, -1)
        {
        }

        internal Family(SimilarityCache cache, IEnumerable<int>? docs, int mandatoryMasterDocument = -1)
        {
            _similarities = cache;
            _mandatoryMasterDocument = mandatoryMasterDocument;
            Documents = new DocumentCollection(this);
            if (docs != null)
            {
                Documents.AddRange(docs);
            }

            // Only a positive mandatory master is checked; it must be one of the documents, or the
            // constructor throws ArgumentException.
            if (mandatoryMasterDocument > 0 && !Documents.Contains(mandatoryMasterDocument))
            {
                throw new ArgumentException("Master document must be included in family's documents");
            }
        }

        #endregion

        internal static Family Join(Family fam1, Family fam2)
        {
            // Ordering so that fam1 has the larger mandatory master means a family with a positive
            // one passes it to the result, since -1 marks none.
            if (fam2._mandatoryMasterDocument > fam1._mandatoryMasterDocument)
            {
                return Join(fam2, fam1);
            }

            var retval = new Family(fam1._similarities, fam1.Documents, fam1._mandatoryMasterDocument);
            retval.Documents.AddRange(fam2.Documents);
            // Without a mandatory master, the candidates are narrowed to the possible masters of
            // either family that still relate to every combined document; documents in both
            // families stay listed twice. This assignment must come after AddRange, whose inserts
            // reset _possibleMasters to null.
            if (retval._mandatoryMasterDocument < 0)
            {
                retval._possibleMasters = retval.GetPossibleMasters(fam1.PossibleMasters.Union(fam2.PossibleMasters)
                    ).ToArray();
            }

            return retval;
        }

        internal byte GetSimilarity(int doc1, int doc2)
        {
            // A document counts as fully similar to itself, with score 100, without asking the
            // cache.
            if (doc1 == doc2)
            {
                return 100;
            }

            return _similarities.GetRelationship(doc1, doc2);
        }

        /// <summary>
        /// Equal families share the same SimilarityCache instance and hold the same document set.
        /// </summary>
        internal bool Equals(Family aFamily)
        {
            if (this == aFamily)
            {
                return true;
            }

            // assessing _similarities inequality first 
            // because computing Documents.Equals is time consuming.
            if (aFamily._similarities != _similarities)
            {
                return false;
            }

            return aFamily.Documents.Equals(Documents);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // We don't use IsAssignableFrom() because we don't want to test for child class
            if (obj.GetType() != typeof(Family))
            {
                return false;
            }

            return Equals((Family) obj);
        }

        /// <summary>
        /// Uses only the document hash, which matches Equals because equal families have equal
        /// document sets.
        /// </summary>
        public override int GetHashCode()
        {
            return Documents.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} Documents", Documents.Count);
        }

        /// <summary>
        /// Sets each memo back to its not-computed mark: null, -1 and 0.
        /// </summary>
        internal void _resetMemoizedData()
        {
            _possibleMasters = null;
            _masterDoc = -1;
            _weight = 0u;
        }
        #region private methods

        private IEnumerable<int> GetPossibleMasters()
        {
            // A positive mandatory master is the only candidate, whatever its relationships.
            if (_mandatoryMasterDocument > 0)
            {
                return new[] {_mandatoryMasterDocument};
            }

            return GetPossibleMasters(Documents);
        }
        /// <summary>
        /// A candidate qualifies when the cache reports as many relationships between it and the
        /// distinct documents as there are other documents: in {1,2,3} docCount is 2, so doc 1
        /// needs two. The Where is lazy, and callers turn it into an array.
        /// </summary>
        private IEnumerable<int> GetPossibleMasters(IEnumerable<int> candidates)
        {
            var docList = new HashSet<int>(Documents);
            int docCount = docList.Count - 1;
            return candidates.Where(x => _similarities.GetRelationships(x, docList).Count() == docCount);
        }
        
        /// <summary>
        /// Merging needs one shared cache, at most one family with a positive mandatory master, and
        /// some possible master of either family that relates to every document of both. After the
        /// swap, a family with a mandatory master is fam2, whose PossibleMasters holds only that
        /// master.
        /// </summary>
        internal static bool CanMerge(Family fam1, Family fam2)
        {
            if (fam1._similarities != fam2._similarities)
            {
                return false;
            }
            if (fam1._mandatoryMasterDocument > 0 && fam2._mandatoryMasterDocument > 0)
            {
                return false;
            }
            if (fam1._mandatoryMasterDocument > fam2._mandatoryMasterDocument)
            {
                return CanMerge(fam2, fam1);
            }

            var possibleMasters = fam1.PossibleMasters.Concat(fam2.PossibleMasters);
            var allDocs = fam1.Documents.Concat(fam2.Documents);
            return possibleMasters.Any(x => RelatesToAll(x, allDocs, fam1._similarities));

        }

        private static bool RelatesToAll(int doc1, IEnumerable<int> docs, SimilarityCache similarities)
        {
            return docs.All(aDoc => similarities.RelationshipExists(doc1, aDoc));
        }

        /// <summary>
        /// A single document or a mandatory master decides at once. Otherwise the candidate with
        /// the highest summed score wins, and a tie goes to the one
        /// GroupingEngine.DocumentOrderingDelegate places first; starting from -1 and 0, the method
        /// returns -1 when there are no candidates.
        /// </summary>
        private int GetMasterDocument()
        {
            int master = -1;
            uint maxScore = 0;

            if (Documents.Count == 1)
            {
                return Documents[0];
            }

            if (_mandatoryMasterDocument > 0)
            {
                return _mandatoryMasterDocument;
            }

            foreach (int doc in PossibleMasters)
            {
                uint score = GetMasterScore(doc);
                if (score > maxScore ||
                    (score == maxScore && GroupingEngine.DocumentOrderingDelegate(doc, master) < 0))
                {
                    master = doc;
                    maxScore = score;
                }
            }

            return master;
        }

        private uint GetMasterScore(int aMaster)
        {
            // Adds up the positive scores to the other documents in a uint so that byte scores
            // cannot overflow: 95 and 88 give 183. A document listed twice counts twice.
            return GetRelationshipScores(aMaster, Documents).Aggregate<byte, uint>(0u, (x, y) => x + y);
        }

        private IEnumerable<byte> GetRelationshipScores(int pivot, IEnumerable<int> docs)
        {
            foreach (var x in docs)
            {
                if (x != pivot)
                {
                    byte relationship = _similarities.GetRelationship(pivot, x);
                    if (relationship > 0)
                    {
                        yield return relationship;
                    }
                }
            }
        }
        #endregion

        #region debug asserts

        /// <summary>
        /// The Conditional attribute keeps calls to this method only in builds that define DEBUG;
        /// there it throws when the two families use different cache instances.
        /// </summary>
        [Conditional("DEBUG")]
        private static void AssertSameSimilarityCache(Family fam1, Family fam2)
        {
            if (fam1._similarities != fam2._similarities)
            {
                throw new InvalidOperationException("Similarity caches do not match.");
            }
        }

        /// <summary>
        /// Also DEBUG-only; it throws when both families carry a positive mandatory master, the
        /// same pair CanMerge rejects.
        /// </summary>
        [Conditional("DEBUG")]
        private static void AssertNotBothAncestral(Family fam1, Family fam2)
        {
            if (fam1._mandatoryMasterDocument > 0 && fam2._mandatoryMasterDocument > 0)
            {
                throw new InvalidOperationException("Cannot merge two families that both have mandatory master documents");
            }
        }
        #endregion
    }
}
