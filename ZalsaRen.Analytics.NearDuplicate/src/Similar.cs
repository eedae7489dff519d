using System;

namespace ZalsaRen.Analytics.NearDuplicate
{
    /// <summary>
    /// A similarity record between two documents.
    /// </summary>
    /// <remarks>
    /// This class is specifically geared at representing similarity records that are part of a cluster. In other words, it's hash2Score
    /// value MUST be greater than the threshold value that was used to generate the cluster in which it belongs.
    /// </remarks>
    public class Similar : IEquatable<Similar>
    {
        private readonly int _hash1Id;
        private readonly int _hash2Id;
        private readonly byte _clusterScore;
        private readonly byte? _familyScore;

        /// <summary>
        /// The Id of the first Hash in this Similarity record
        /// </summary>
        public int Hash1Id { get { return _hash1Id; } }
        /// <summary>
        /// The Id of the second Hash in this Similarity record.
        /// </summary>
        public int Hash2Id { get { return _hash2Id; } }
        /// <summary>
        /// A rough text similarity score between hash1 and hash2.
        /// </summary>
        public byte ClusterScore { get { return _clusterScore; } }
        /// <summary>
        /// A fine text similarity score value between hash1 and hash 2.
        /// </summary>
        public byte? FamilyScore { get { return _familyScore; } }

        /// <summary>
        /// Create a new Similar record.
        /// </summary>
        /// <param name="hash1"></param>
        /// <param name="hash2"></param>
        /// <param name="clusterScore"></param>
        /// <param name="familyScore"></param>
        public Similar(int hash1, int hash2, byte clusterScore, byte? familyScore)
        {
            // The ids are stored in ascending order, so (a, b) and (b, a) give the same record,
            // compare equal and hash alike.
            if (hash1 < hash2)
            {
                _hash1Id = hash1;
                _hash2Id = hash2;
            }
            else
            {
                _hash1Id = hash2;
                _hash2Id = hash1;
            }
            _clusterScore = clusterScore;
            _familyScore = familyScore;
        }

        /// <summary>
        /// Overloaded and strongly typed version of IEquatable.Equals
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(Similar other)
        {
            // Check for null
            if (other == null) return false;

            // Check for same reference.
            if (ReferenceEquals(other, this)) return true;

            // Check whether the compared object references the same data;
            // both hash values must be the same for this to be true.
            return Hash1Id == other.Hash1Id && Hash2Id == other.Hash2Id;
        }

        /// <summary>
        /// Overloaded version of Object.Equals
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            Similar sim = obj as Similar;
            return sim != null && Equals(sim);
        }

        /// <summary>
        /// Returns a hash code 
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            uint idx = (uint)Hash2Id;
            // Hash2Id's bytes are reversed before the xor so nearby ids do not cancel. Example:
            // ids 3 and 5 give 3 ^ 0x05000000 = 0x05000003.
            return Hash1Id
                ^ (int)(((idx & 0x000000FF) << 24) | ((idx & 0x0000FF00) << 8) | ((idx & 0x00FF0000) >> 8) | ((idx & 0xFF000000) >> 24));
        }
    }

}
