/*
 * Holds the immutable outcome of comparing two code records: a cluster score and, when one was
 * assigned, a family score. Equality uses both scores, and a missing family score differs from any
 * value.
 */
namespace ZalsaRen.Analytics.NearDuplicate {
    public struct CompareResult {
        readonly byte _clusterScore;
        readonly byte? _familyScore;

        public byte ClusterScore { get { return _clusterScore; } }

        public byte? FamilyScore { get { return _familyScore; } }

        public CompareResult(byte clusterScore, byte? familyScore) {
            _clusterScore = clusterScore;
            _familyScore = familyScore;
        }

        public bool Equals(CompareResult other) {
            return _clusterScore.Equals(other._clusterScore) && _familyScore.Equals(other._familyScore);
        }

        public override bool Equals(object obj) {
            return obj is CompareResult && Equals((CompareResult) obj);
        }

        public static bool operator ==(CompareResult result1, CompareResult result2) {
            return result1.Equals(result2);
        }

        public static bool operator !=(CompareResult result1, CompareResult result2) {
            return !result1.Equals(result2);
        }

        /// <summary>
        /// Packs the family score above the low byte that holds the cluster score: cluster 80 with
        /// family 90 gives 90 &lt;&lt; 8 | 80 = 23120. A missing family score hashes as the cluster
        /// score alone, the same as a family score of 0.
        /// </summary>
        public override int GetHashCode() {
            if (_familyScore == null)
                return _clusterScore;
            return _familyScore.Value << 8 | _clusterScore;
        }
    }
}
