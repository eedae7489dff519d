using System;

namespace ZalsaRen.Analytics.NearDuplicate
{
    /// <summary>
    /// Statistics for a particular Export
    /// </summary>
    /// <remarks>Note that this class's constructors are intentionally marked internal to prevent user error. Users should not create Export objects directly.</remarks>
    public class ExportStat : IEquatable<ExportStat>
    {
        private readonly int? _previousResultSetId;
        private readonly int _id;
        private readonly string _name;
        private readonly DateTime _creationDate;
        private readonly byte _clusterThreshold;
        private readonly byte _familyThreshold;

        /// <summary>
        /// The unique identifier of this result set.
        /// </summary>
        public int Id { get { return _id; } }
        /// <summary>
        /// The user-assigned name for this result set.
        /// </summary>
        public string Name { get { return _name; } }
        /// <summary>
        /// The cluster threshold used for this result set.
        /// </summary>
        public byte ClusterThreshold { get { return _clusterThreshold; } }
        /// <summary>
        /// The family threshold used for this result set.
        /// </summary>
        public byte FamilyThreshold { get { return _familyThreshold; } }
        /// <summary>
        /// The date this result set was created.
        /// </summary>
        public DateTime CreationDate { get { return _creationDate; } }
        /// <summary>
        /// The result set that was used to create impact stats for this result set.
        /// </summary>
        public int? PreviousResultSetId { get { return _previousResultSetId; } }

        /// <summary>
        /// Internal, so only this library creates ExportStat instances.
        /// </summary>
        internal ExportStat(int id, string name, byte clusterThreshold, byte familyThreshold, DateTime creationDate, int? previousResultSetId)
        {
            // Name is required because both equality and the hash code rely on it.
            if (string.IsNullOrEmpty(name)) { throw new ArgumentNullException("name"); }
            _id = id;
            _name = name;
            _clusterThreshold = clusterThreshold;
            _familyThreshold = familyThreshold;
            _creationDate = creationDate;
            _previousResultSetId = previousResultSetId;
        }

        /// <summary>
        /// Returns true if other is not null and references the same ExportStat.
        /// </summary>
        public bool Equals(ExportStat other)
        {
            // Check for null
            if (other == null) { return false; }

            // Check whether the compared object references the same data
            if (ReferenceEquals(other, this)) { return true; }

            // This is a reference type, so compare using Name property
            return Name == other.Name;
        }

        /// <summary>
        /// Returns true if other is not null, can be cast to an ExportStat, and references the same ExportStat.
        /// </summary>
        public override bool Equals(object obj)
        {
            ExportStat other = obj as ExportStat;
            return other != null && Equals(other);
        }

        /// <summary>
        /// Returns a hash code based on the Name property and repeatable for the same ExportStat.
        /// </summary>
        public override int GetHashCode()
        {
            // Name is never null after construction, so the base fallback is not reached through
            // the constructor.
            if (this.Name != null)
                return this.Name.GetHashCode();
            else
                return base.GetHashCode();
        }
    }
}
