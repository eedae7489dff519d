using System;

namespace ZalsaRen.Analytics.NearDuplicate
{
    /// <summary>
    /// Represents a single document within an Export Result Set
    /// </summary>
    public class ExportResult : IEquatable<ExportResult>
    {
        private readonly int _cluster;
        private readonly int _family;
        private readonly int _documentSort;
        private readonly bool _isMaster;
        private readonly byte _score;
        private readonly int _hashId;
        private readonly int _exportId;

        /// <summary>
        /// The export statistics this results belongs to.
        /// </summary>
        public int ExportId { get { return _exportId; } }

        /// <summary>
        /// The hash of the underlying document.
        /// </summary>
        public int HashId { get { return _hashId; } }

        /// <summary>
        /// The cluster this document belongs to.
        /// </summary>
        public int Cluster { get { return _cluster; } }

        /// <summary>
        /// The family this document belongs to.
        /// </summary>
        public int Family { get { return _family; } }

        /// <summary>
        /// The absolute position of the document after sorting the result
        /// </summary>
        public int DocumentSort { get { return _documentSort; } }

        /// <summary>
        /// Whether this document is the most inclusive in its family.
        /// </summary>
        public bool IsMaster { get { return _isMaster; } }

        /// <summary>
        /// The similarity score of this document relative to its family master.
        /// </summary>
        public byte Score { get { return _score; } }

        /// <summary>
        /// Creates a new Export Result
        /// </summary>
        /// <param name="export"></param>
        /// <param name="hashId"></param>
        /// <param name="cluster"></param>
        /// <param name="family"></param>
        /// <param name="documentSort"></param>
        /// <param name="isMaster"></param>
        /// <param name="score"></param>
        public ExportResult(int export, int hashId, int cluster, int family, int documentSort, bool isMaster, byte score)
        {
            // The constructor checks no ranges; Score may take any value from 0 to 255.
            _exportId = export;
            _hashId = hashId;
            _cluster = cluster;
            _family = family;
            _documentSort = documentSort;
            _isMaster = isMaster;
            _score = score;
        }

        /// <summary>
        /// Overloaded and strongly typed version of IEquatable.Equals
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(ExportResult other)
        {
            // Check for null.
            if (other == null) return false;

            // Check for same reference.
            if (ReferenceEquals(other, this)) return true;

            // Check for equality in export id and hash id.
            return ExportId == other.ExportId && HashId == other.HashId;
        }

        /// <summary>
        /// Overloaded version of Object.Equals
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            ExportResult other = obj as ExportResult;
            return other != null && Equals(other);
        }

        /// <summary>
        /// Returns a hashcode based on ExportId and HashId
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            uint eid = (uint)ExportId;
            // ExportId's bytes are reversed before the xor so small ids in both fields do not
            // cancel. Example: ExportId 1 becomes 0x01000000, and with HashId 1 the result is
            // 0x01000001 rather than 0.
            return HashId
                ^ (int)(((eid & 0x000000FF) << 24) | ((eid & 0x0000FF00) << 8) | ((eid & 0x00FF0000) >> 8) | ((eid & 0xFF000000) >> 24)); // We need to switch the bits to not conflict with HashId.
        }
    }
}
