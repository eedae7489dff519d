/*
 * Stores pairwise byte similarity scores between integer document IDs. Each pair is kept exactly
 * once, keyed by the smaller ID and mapped to a sorted list from the larger ID to the score. Every
 * public entry point reorders its two IDs so the argument order does not matter. Similarity values
 * returned to callers are normalized the same way, with Doc1 no larger than Doc2. Documents lists
 * every ID ever passed to AddRelationship.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

namespace ZalsaRen.Analytics.NearDuplicate.Families
{
    /// <summary>
    /// An immutable value for one scored document pair.
    /// </summary>
    internal class Similarity
    {
        private readonly int _doc1;
        private readonly int _doc2;
        private readonly byte _score;

        public int Doc1 => _doc1;

        public int Doc2 => _doc2;

        public byte Score => _score;

        /// <summary>
        /// Orders the pair so that Doc1 is the smaller ID; calling it with 7, 3 and 90 gives Doc1
        /// 3, Doc2 7 and Score 90.
        /// </summary>
        public Similarity(int doc1, int doc2, byte score)
        {
            if (doc1 < doc2)
            {
                _doc1 = doc1;
                _doc2 = doc2;
            }
            else
            {
                _doc1 = doc2;
                _doc2 = doc1;
            }

            _score = score;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0} - {1} @ {2})", Doc1, Doc2, Score);
        }

        /// <summary>
        /// Equality includes the score, so the same pair with two different scores does not compare
        /// as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (Similarity)obj;

            return Doc1 == other.Doc1 && Doc2 == other.Doc2 && Score == other.Score;
        }

        /// <summary>
        /// The hash ignores the score, which stays consistent with Equals because equal values
        /// share both IDs. For the pair (3, 7), the shift binds tighter than the XOR, giving 196608
        /// ^ 7 = 196615.
        /// </summary>
        public override int GetHashCode()
        {
            return _doc1 << 16 ^ _doc2;
        }
    }

    internal class SimilarityCache
    {
        /// <summary>
        /// Only the smaller ID of a pair has an outer entry, and its inner list iterates in
        /// ascending order of the larger ID.
        /// </summary>
        private readonly Dictionary<int, SortedList<int, byte>> _lookup = new Dictionary<int, SortedList<int, byte>>();
        private readonly HashSet<int> _docList = new HashSet<int>();
        #region Properties

        internal IEnumerable<int> Documents => _docList;

        /// <summary>
        /// Yields each stored pair once, walking outer keys in dictionary order and inner keys in
        /// ascending order.
        /// </summary>
        internal IEnumerable<Similarity> Relationships
        {
            get
            {
                foreach (KeyValuePair<int, SortedList<int, byte>> outerPair in this._lookup)
                {
                    foreach (KeyValuePair<int, byte> kvp in outerPair.Value)
                    {
                        yield return new Similarity(outerPair.Key, kvp.Key, kvp.Value);
                    }
                }
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// The recursive call swaps the IDs at most once. Adding a pair that already exists
        /// overwrites its score, and a pair whose two IDs are equal is stored under that ID.
        /// </summary>
        internal void AddRelationship(int id1, int id2, byte score)
        {
            if (id1 > id2)
            {
                AddRelationship(id2, id1, score);
            }
            else
            {
                SortedList<int, byte> current;

                if (!_lookup.TryGetValue(id1, out current))
                {
                    current = new SortedList<int, byte>();
                    _lookup.Add(id1, current);
                }

                current[id2] = score;
                _docList.Add(id1);
                _docList.Add(id2);
            }
        }

        /// <summary>
        /// There is no presence check, so a pair that was never added throws KeyNotFoundException.
        /// A self pair counts here only if it was explicitly added.
        /// </summary>
        internal byte GetRelationship(int id1, int id2)
        {
            return id1 >= id2
                ? _lookup[id2][id1]
                : _lookup[id1][id2];
        }

        /// <summary>
        /// A self pair reports true even when nothing is stored for it.
        /// </summary>
        public bool RelationshipExists(int id1, int id2)
        {
            if (id1 > id2)
            {
                return RelationshipExists(id2, id1);
            }

            if (id1 == id2)
            {
                return true;
            }

            SortedList<int, byte> current;

            if (!_lookup.TryGetValue(id1, out current))
            {
                return false;
            }

            return current.ContainsKey(id2);
        }

        /// <summary>
        /// Duplicate input IDs collapse into the set. Each pair is yielded at most once because it
        /// is stored only under its smaller ID; for example, {3, 7, 9} with stored pairs (3, 7) and
        /// (7, 12) yields only (3, 7).
        /// </summary>
        public IEnumerable<Similarity> GetRelationshipsAmongDocuments(IEnumerable<int> documentList)
        {
            var documents = new HashSet<int>(documentList);

            foreach (var doc1 in documents)
            {
                foreach (var relationship in GetRelationshipsFromDocument(doc1))
                {
                    if (documents.Contains(relationship.Doc2))
                    {
                        yield return relationship;
                    }
                }
            }
        }

        /// <summary>
        /// Only reaches pairs in which id1 is the smaller ID; pairs in which id1 is larger are not
        /// returned.
        /// </summary>
        private IEnumerable<Similarity> GetRelationshipsFromDocument(int id1)
        {
            SortedList<int, byte> current;

            if (_lookup.TryGetValue(id1, out current))
            {
                foreach (var pair in current)
                {
                    yield return new Similarity(id1, pair.Key, pair.Value);
                }
            }
            
        }

        /// <summary>
        /// Normalizes each pivot-other pair and silently skips pairs that have no stored score.
        /// </summary>
        internal IEnumerable<Similarity> GetRelationships(int pivotId, HashSet<int> others)
        {
            foreach (var otherId in others)
            {
                byte score;

                if (TryGetRelationship(pivotId, otherId, out score))
                {
                    yield return new Similarity(pivotId, otherId, score);
                }
            }
        }

        /// <summary>
        /// On a miss, score is set to zero and false is returned.
        /// </summary>
        private bool TryGetRelationship(int id1, int id2, out byte score)
        {
            if (id1 > id2)
            {
                return TryGetRelationship(id2, id1, out score);
            }

            SortedList<int, byte> current;

            if (_lookup.TryGetValue(id1, out current))
            {
                return current.TryGetValue(id2, out score);
            }

            score = default(byte);
            return false;
        }
        #endregion
    }
}
