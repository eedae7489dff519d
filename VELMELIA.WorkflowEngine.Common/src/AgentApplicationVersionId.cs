/*
 * Wraps a positive Int32 as a typed identifier for agent application versions, so it cannot be
 * mixed up with other integer ids. Validation happens in the constructor and the explicit cast
 * from Int32; equality, ordering and hashing all use the wrapped integer. Reading the number back
 * is an implicit conversion to Int32, so the struct can be passed wherever an Int32 is expected.
 */
using System;
using System.Diagnostics;

namespace VELMELIA.WorkflowEngine.Common
{
    [DebuggerDisplay("{IdValue}")]
    public readonly struct AgentApplicationVersionId : IEquatable<AgentApplicationVersionId>,
        IComparable<AgentApplicationVersionId>
    {
        /// <summary>
        /// Positive for any instance built through the constructor or the cast; only a default
        /// instance, such as NoId, holds 0.
        /// </summary>
        private readonly Int32 IdValue;

        public AgentApplicationVersionId(Int32 agentApplicationVersionId)
        {
            if (agentApplicationVersionId <= 0)
            {
                throw new ArgumentException(
                    "Invalid value was provided: " + agentApplicationVersionId, nameof(agentApplicationVersionId));
            }

            IdValue = agentApplicationVersionId;
        }

        /// <summary>
        /// Has no initializer, so it holds the default struct with IdValue 0, a value the
        /// constructor rejects; it equals every other default instance.
        /// </summary>
        public static AgentApplicationVersionId NoId { get; }

        public static bool operator ==(AgentApplicationVersionId left, AgentApplicationVersionId right) => left.Equals(right);
        public static bool operator !=(AgentApplicationVersionId left, AgentApplicationVersionId right) => !left.Equals(right);

        public static bool operator >(AgentApplicationVersionId left, AgentApplicationVersionId right) =>
            left.CompareTo(right) > 0;

        /// <summary>
        /// CompareTo returns only -1, 0 or 1, so "greater than -1" means greater or equal, and
        /// "less than 1" below means less or equal.
        /// </summary>
        public static bool operator >=(AgentApplicationVersionId left, AgentApplicationVersionId right) =>
            left.CompareTo(right) > -1;

        public static bool operator <(AgentApplicationVersionId left, AgentApplicationVersionId right) =>
            left.CompareTo(right) < 0;

        public static bool operator <=(AgentApplicationVersionId left, AgentApplicationVersionId right) =>
            left.CompareTo(right) < 1;

        public static implicit operator Int32(AgentApplicationVersionId id) => id.IdValue;

        /// <summary>
        /// Checks before calling the constructor, so a cast of 0 or a negative number throws
        /// InvalidCastException rather than ArgumentException.
        /// </summary>
        public static explicit operator AgentApplicationVersionId(Int32 idValue)
        {
            if (idValue <= 0)
            {
                throw new InvalidCastException("Cannot cast a value less than or equal to 0.");
            }

            return new AgentApplicationVersionId(idValue);
        }

        /// <summary>
        /// Example: 5 compared with 9 gives -1, 9 with 9 gives 0, 9 with 5 gives 1.
        /// </summary>
        public int CompareTo(AgentApplicationVersionId other)
        {
            if (IdValue < other.IdValue)
            {
                return -1;
            }

            return IdValue == other.IdValue ? 0 : 1;
        }

        public override bool Equals(object obj)
        {
            if (obj is AgentApplicationVersionId otherAgentApplicationVersionId)
            {
                return Equals(otherAgentApplicationVersionId);
            }

            return false;
        }

        public bool Equals(AgentApplicationVersionId other) => IdValue == other.IdValue;

        /// <summary>
        /// The hash is the id itself, which matches Equals because equal ids have equal values.
        /// </summary>
        public override int GetHashCode() => IdValue;

        public override string ToString() => IdValue.ToString();
    }
}
