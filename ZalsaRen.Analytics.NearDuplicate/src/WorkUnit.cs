using System;

namespace ZalsaRen.Analytics.NearDuplicate
{
    /// <summary>
    /// Represents a task in the proposal engine
    /// </summary>
    public sealed class WorkUnit : IEquatable<WorkUnit>
    {
        private readonly WorkUnitStatus _status;
        private readonly string _workstation;
        private readonly byte _progress;
        private readonly int _set1Id;
        private readonly int _set2Id;
        private readonly DateTime? _lastActivity;

        /// <summary>
        /// The source set for the work unit when comparing across two DocSets.
        /// </summary>
        /// <remarks>
        /// If this is greater than Set2Id, the roles are reversed.
        /// </remarks>
        public int Set1Id { get { return _set1Id; } }

        /// <summary>
        /// The target set for the work unit when comparing across two DocSets.
        /// </summary>
        public int Set2Id { get { return _set2Id; } }

        /// <summary>
        /// The current status of the unit.
        /// </summary>
        public WorkUnitStatus Status { get { return _status; } }

        /// <summary>
        /// The last activity note emitted by an agent.
        /// </summary>
        public DateTime? LastActivity { get { return _lastActivity; } }

        /// <summary>
        /// An indicator of how far along it is on its execution.
        /// </summary>
        public byte Progress { get { return _progress; } }

        /// <summary>
        /// The Workstation currently handling this unit
        /// </summary>
        public string Workstation { get { return _workstation; } }

        /// <summary>
        /// Create a new WorkUnit.
        /// </summary>
        /// <param name="set1"></param>
        /// <param name="set2"></param>
        /// <param name="status"></param>
        /// <param name="lastActivity"></param>
        /// <param name="progress"></param>
        /// <param name="workstation"></param>
        public WorkUnit(int set1, int set2, WorkUnitStatus status, DateTime? lastActivity, byte progress, string workstation)
        {
            // The set ids are stored in ascending order, so (a, b) and (b, a) make the same unit,
            // compare equal and hash alike.
            if (set1 <= set2)
            {
                _set1Id = set1;
                _set2Id = set2;
            }
            else {
                _set1Id = set2;
                _set2Id = set1;
            }
            _status = status;
            _lastActivity = lastActivity;
            _progress = progress;
            _workstation = workstation;
        }

        /// <summary>
        /// Equality tests based on value.
        /// </summary>
        public bool Equals(WorkUnit other) { if (other == null) { return false; } if (ReferenceEquals(this, other)) { return true; } return Set1Id == other.Set1Id && Set2Id == other.Set2Id; }

        /// <summary>
        /// Equality tests based on value.
        /// </summary>
        public override bool Equals(object obj) { return obj is WorkUnit && Equals((WorkUnit)obj); }

        /// <summary>
        /// Equality tests based on value.
        /// </summary>
        public static bool operator ==(WorkUnit u1, WorkUnit u2)
        {
            if (ReferenceEquals(u1, null))
            {
                if (ReferenceEquals(u2, null)) return true;
                return false;
            }

            return u1.Equals(u2);
        }

        /// <summary>
        /// Equality tests based on value.
        /// </summary>
        public static bool operator !=(WorkUnit u1, WorkUnit u2)
        {
            return !(u1 == u2);
        }

        /// <summary>
        /// Create a hash code by combining set1 with set2.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            uint idx = (uint)Set2Id;
            // Set2Id's bytes are reversed before the xor so pairs with small ids do not cancel.
            // Example: (2, 2) gives 0x02000002 rather than 0.
            return Set1Id
                ^ (int)(((idx & 0x000000FF) << 24) | ((idx & 0x0000FF00) << 8) | ((idx & 0x00FF0000) >> 8) | ((idx & 0xFF000000) >> 24));
        }
    }
}
