/*
 * Wraps a positive Int32 as a typed identifier for base agent library paths, with validation,
 * comparison operators and an implicit conversion back to Int32. Two ready-made values are
 * offered: EmptyPathId, which is the id 1, and NoId, the default struct with value 0. The
 * constructor and the explicit cast both refuse zero and negatives, so NoId can only come from the
 * parameterless struct constructor.
 */
using System;
using System.Diagnostics;

namespace VELMELIA.WorkflowEngine.Common
{
    [DebuggerDisplay("{IdValue}")]
    public readonly struct BaseAgentLibraryPathId : IEquatable<BaseAgentLibraryPathId>,
        IComparable<BaseAgentLibraryPathId>
    {
        private readonly Int32 IdValue;

        public BaseAgentLibraryPathId(Int32 baseAgentLibraryPathId)
        {
            if (baseAgentLibraryPathId <= 0)
            {
                throw new ArgumentException(
                    "Invalid value was provided: " + baseAgentLibraryPathId, nameof(baseAgentLibraryPathId));
            }

            IdValue = baseAgentLibraryPathId;
        }

        /// <summary>
        /// Built once through the validating constructor with the value 1, so any path id of 1
        /// compares equal to it.
        /// </summary>
        public static BaseAgentLibraryPathId EmptyPathId { get; } = new BaseAgentLibraryPathId(1);

        /// <summary>
        /// Expression-bodied, so each read makes a new default struct with IdValue 0; the
        /// parameterless struct constructor skips the positive-value check, and all such instances
        /// are equal to each other.
        /// </summary>
        public static BaseAgentLibraryPathId NoId => new BaseAgentLibraryPathId();

        public static bool operator ==(BaseAgentLibraryPathId left, BaseAgentLibraryPathId right) =>
            left.Equals(right);

        public static bool operator !=(BaseAgentLibraryPathId left, BaseAgentLibraryPathId right) => !left.Equals(right);

        public static bool operator >(BaseAgentLibraryPathId left, BaseAgentLibraryPathId right) =>
            left.CompareTo(right) > 0;

        /// <summary>
        /// CompareTo only yields -1, 0 or 1, so "&gt; -1" is greater-or-equal and "&lt; 1" below is
        /// less-or-equal.
        /// </summary>
        public static bool operator >=(BaseAgentLibraryPathId left, BaseAgentLibraryPathId right) =>
            left.CompareTo(right) > -1;

        public static bool operator <(BaseAgentLibraryPathId left, BaseAgentLibraryPathId right) =>
            left.CompareTo(right) < 0;

        public static bool operator <=(BaseAgentLibraryPathId left, BaseAgentLibraryPathId right) =>
            left.CompareTo(right) < 1;

        public static implicit operator Int32(BaseAgentLibraryPathId id) => id.IdValue;

        /// <summary>
        /// The check runs before the constructor, so casting 0 or a negative number fails with
        /// InvalidCastException instead of ArgumentException.
        /// </summary>
        public static explicit operator BaseAgentLibraryPathId(Int32 idValue)
        {
            if (idValue <= 0)
            {
                throw new InvalidCastException("Cannot cast a value less than or equal to 0.");
            }

            return new BaseAgentLibraryPathId(idValue);
        }

        /// <summary>
        /// Example: id 2 against id 7 returns -1, 7 against 7 returns 0, and 7 against 2 returns 1.
        /// </summary>
        public int CompareTo(BaseAgentLibraryPathId other)
        {
            if (IdValue < other.IdValue)
            {
                return -1;
            }

            return IdValue == other.IdValue ? 0 : 1;
        }

        public override bool Equals(object obj)
        {
            if (obj is BaseAgentLibraryPathId otherBaseAgentLibraryPathId)
            {
                return Equals(otherBaseAgentLibraryPathId);
            }

            return false;
        }

        public bool Equals(BaseAgentLibraryPathId other) => IdValue == other.IdValue;

        /// <summary>
        /// Uses the wrapped number as the hash, which stays consistent with Equals.
        /// </summary>
        public override int GetHashCode() => IdValue;

        public override string ToString() => IdValue.ToString();
    }
}
