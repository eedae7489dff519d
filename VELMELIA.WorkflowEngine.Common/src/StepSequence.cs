/*
 * Wraps a non-negative Int32 as a step's position within a workflow, with 0 reserved as NotAStep.
 * Comparison and equality work against both another StepSequence and a plain Int32, and the hash
 * is the number itself, so a sequence and an int of the same value match each other in equality
 * and hashing. Subtraction bottoms out at NotAStep instead of throwing, while addition goes
 * through the constructor and throws if the result is negative.
 */
using System;
using System.Diagnostics;

namespace VELMELIA.WorkflowEngine.Common
{
    [DebuggerDisplay("{Sequence}")]
    public readonly struct StepSequence : IEquatable<StepSequence>, IEquatable<Int32>, IComparable<StepSequence>,
        IComparable<Int32>
    {
        /// <summary>
        /// Unlike the id structs, zero is accepted here; only negative numbers are refused.
        /// </summary>
        private readonly Int32 Sequence;

        public StepSequence(Int32 sequence)
        {
            if (sequence < 0)
            {
                throw new ArgumentException(
                    "Invalid value was provided: " + sequence, nameof(sequence));
            }

            Sequence = sequence;
        }

        /// <summary>
        /// Equal to the default struct, value 0, and is what subtraction returns when the result
        /// drops below 1.
        /// </summary>
        public static StepSequence NotAStep { get; } = new StepSequence();

        public static bool operator ==(StepSequence left, StepSequence right) => left.Equals(right);

        public static bool operator !=(StepSequence left, StepSequence right) => !left.Equals(right);

        /// <summary>
        /// Int32 overloads let code compare a sequence with a literal, such as step &gt; 0, without
        /// building a StepSequence first.
        /// </summary>
        public static bool operator >(StepSequence left, Int32 right) => left.CompareTo(right) > 0;
        public static bool operator >(StepSequence left, StepSequence right) => left.CompareTo(right) > 0;

        public static bool operator >=(StepSequence left, Int32 right) => left.CompareTo(right) > -1;
        public static bool operator >=(StepSequence left, StepSequence right) => left.CompareTo(right) > -1;

        public static bool operator <(StepSequence left, Int32 right) => left.CompareTo(right) < 0;
        public static bool operator <(StepSequence left, StepSequence right) => left.CompareTo(right) < 0;

        public static bool operator <=(StepSequence left, Int32 right) => left.CompareTo(right) < 1;
        public static bool operator <=(StepSequence left, StepSequence right) => left.CompareTo(right) < 1;

        /// <summary>
        /// Any result below 1 returns NotAStep; example: 3 - 2 gives 1, while 3 - 5 would be -2 and
        /// gives NotAStep.
        /// </summary>
        public static StepSequence operator -(StepSequence left, Int32 right)
        {
            var result = left.Sequence - right;
            if (result < 1)
            {
                return NotAStep;
            }

            return new StepSequence(result);
        }

        /// <summary>
        /// Decrementing sequence 1 therefore gives NotAStep instead of throwing.
        /// </summary>
        public static StepSequence operator --(StepSequence seq) => seq - 1;

        /// <summary>
        /// No clamping here: a negative right operand that drives the sum below 0, such as 3 + -5,
        /// throws ArgumentException from the constructor.
        /// </summary>
        public static StepSequence operator +(StepSequence left, Int32 right) =>
            new StepSequence(left.Sequence + right);

        public static StepSequence operator ++(StepSequence seq) => new StepSequence(seq.Sequence + 1);

        public static implicit operator Int32(StepSequence step) => step.Sequence;

        /// <summary>
        /// Zero is allowed, so casting 0 gives NotAStep; only negatives throw InvalidCastException.
        /// </summary>
        public static explicit operator StepSequence(Int32 step)
        {
            if (step < 0)
            {
                throw new InvalidCastException("Cannot cast a value less than 0.");
            }

            return new StepSequence(step);
        }

        /// <summary>
        /// Example: sequence 4 compared with 6 gives -1, with 4 gives 0, with 2 gives 1.
        /// </summary>
        public int CompareTo(Int32 other)
        {
            if (Sequence < other)
            {
                return -1;
            }

            return Sequence == other ? 0 : 1;
        }

        public int CompareTo(StepSequence other)
        {
            if (Sequence < other.Sequence)
            {
                return -1;
            }

            return Sequence == other.Sequence ? 0 : 1;
        }

        public bool Equals(Int32 other) => Sequence == other;

        /// <summary>
        /// A boxed Int32 with the same number compares equal, matching the Equals(Int32) overload;
        /// other types and null give false.
        /// </summary>
        public override bool Equals(Object obj)
        {
            switch (obj)
            {
                case StepSequence otherWorkSequence:
                    return Equals(otherWorkSequence);
                case Int32 otherInt32:
                    return Equals(otherInt32);
                default:
                    return false;
            }
        }

        public bool Equals(StepSequence other) => Sequence == other.Sequence;

        public override int GetHashCode() => Sequence;

        public override string ToString() => Sequence.ToString();
    }

}
