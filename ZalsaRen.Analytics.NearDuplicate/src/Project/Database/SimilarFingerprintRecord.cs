/*
 * Immutable result of comparing two fingerprints, holding both ids and a float score that
 * ByteScore scales to a byte percentage.
 */
using System;

namespace ZalsaRen.Analytics.NearDuplicate.Project.Database
{
    public class SimilarFingerprintRecord
    {
        private readonly int _baseId;
        private readonly int _similarId;
        private readonly float _score;

        public SimilarFingerprintRecord(int baseId, int similarId, float score)
        {
            _baseId = baseId;
            _similarId = similarId;
            _score = score;
        }

        public int BaseId => _baseId;

        public int SimilarId => _similarId;

        public float Score => _score;

        /// <summary>
        /// Rounds Score times 100 to a byte, so 0.856 gives 86; a scaled value that rounds outside
        /// 0 to 255 throws OverflowException.
        /// </summary>
        internal byte ByteScore => Convert.ToByte(Score * 100);

        public override string ToString()
        {
            return $"[ {BaseId} - {SimilarId} @{ByteScore}";
        }
    }
}
