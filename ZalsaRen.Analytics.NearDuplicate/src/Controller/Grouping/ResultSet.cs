/*
 * Holds the finished result of near-duplicate grouping: a ResultSet carries an id, two byte
 * thresholds and an array of clusters, each Cluster holds an array of families, and each Family
 * holds an array of document ids whose first entry is its master. Each level copies its input
 * sequence into an array when constructed, so the structure stays fixed afterwards. Lookups by
 * document walk the clusters and then their families in stored order, and return the first family
 * that reports the document.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ZalsaRen.Analytics.NearDuplicate.Controller.Grouping
{
    public class ResultSet : IEnumerable<ICluster>, IResultSet
    {
        private readonly int _id;
        private readonly byte _clusterThreshold;
        private readonly byte _familyThreshold;
        private readonly ICluster[] _clusters;

        /// <summary>
        /// Builds a new instance on each read, with id 0, both thresholds 0 and no clusters, so
        /// IsEmpty is true for it.
        /// </summary>
        public static ResultSet Empty => new ResultSet(0, 0, 0, Enumerable.Empty<ICluster>());

        public ResultSet(int id, byte clusterThreshold, byte familyThreshold, IEnumerable<ICluster> clusters)
        {
            _id = id;
            _clusterThreshold = clusterThreshold;
            _familyThreshold = familyThreshold;
            // Copying to an array fixes the cluster list at construction, so later changes to the
            // source sequence, or a lazy query behind it, are not seen.
            _clusters = clusters.ToArray();
        }

        public byte ClusterThreshold => _clusterThreshold;
        public byte FamilyThreshold => _familyThreshold;

        public int Id => _id;

        public bool IsEmpty => !_clusters.Any();

        #region IEnumerable<ICluster> Members

        public IEnumerator<ICluster> GetEnumerator()
        {
            return _clusters.AsEnumerable().GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Returns the first family, in cluster and then family order, whose Contains reports doc,
        /// or null when no family does; the cost grows with the total number of families.
        /// </summary>
        public IFamily GetFamily(int doc)
        {
            foreach (var cluster in _clusters)
            {
                foreach (var family in cluster)
                {
                    if (family.Contains(doc))
                    {
                        return family;
                    }
                }
            }

            return null;
        }

        public bool Contains(int docId)
        {
            return GetFamily(docId) != null;
        }
    }

    public class Cluster : ICluster
    {
        private readonly IFamily[] _families;

        public Cluster(IEnumerable<IFamily> families)
        {
            _families = families.ToArray();
        }

        #region IEnumerable<IFamily> Members

        public IEnumerator<IFamily> GetEnumerator()
        {
            return _families.AsEnumerable().GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }

    public class Family : IFamily
    {
        private readonly int[] _documents;
        private int? _hashCode;

        public Family(IEnumerable<int> documents)
        {
            _documents = documents.ToArray();
        }

        /// <summary>
        /// The first document given to the constructor is the master; on an empty family, index 0
        /// throws IndexOutOfRangeException.
        /// </summary>
        public int MasterDocument => _documents[0];

        #region IEnumerable<int> Members

        public IEnumerator<int> GetEnumerator()
        {
            return _documents.AsEnumerable().GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        public override bool Equals(object obj)
        {
            return Equals(obj as Family);
        }

        /// <summary>
        /// Two families are equal when they have the same length, the same master and the same
        /// documents in any order: {5,2,9} equals {5,9,2} but not {2,5,9}, whose master differs.
        /// Two empty families are equal.
        /// </summary>
        private bool Equals(Family obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (obj._documents.Length != _documents.Length)
            {
                return false;
            }

            if (_documents.Length == 0)
            {
                return true;
            }

            if (obj._documents[0] != _documents[0])
            {
                return false;
            }

            return obj._documents.OrderBy(x => x).SequenceEqual(_documents.OrderBy(x => x));
        }

        /// <summary>
        /// XOR of all ids does not depend on order, so families that are equal under Equals hash
        /// alike. The array never changes after construction, so the value is computed once and
        /// cached; an empty family hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            if (!_hashCode.HasValue)
            {
                _hashCode = _documents.Aggregate(0, (current, id) => current ^ id.GetHashCode());
            }

            return _hashCode.Value;
        }
    }
}
