/*
 * Wraps a positive Int32 as a step definition id that can stand in for either a TaskDefinitionId
 * or a WorkflowDefinitionId. Implicit conversions go both ways between this type and those two id
 * types, and equality works across all three by comparing integer values. Ordering and hashing use
 * the wrapped integer, as in the other id structs.
 */
using System;
using System.Diagnostics;

namespace VELMELIA.WorkflowEngine.Common
{
    [DebuggerDisplay("{IdValue}")]
    public readonly struct StepDefinitionId : IEquatable<StepDefinitionId>, IEquatable<TaskDefinitionId>, IEquatable<WorkflowDefinitionId>,
        IComparable<StepDefinitionId>
    {
        private readonly Int32 IdValue;

        public StepDefinitionId(Int32 stepDefinitionId)
        {
            if (stepDefinitionId <= 0)
            {
                throw new ArgumentException(
                    "Invalid value was provided: " + stepDefinitionId, nameof(stepDefinitionId));
            }

            IdValue = stepDefinitionId;
        }

        /// <summary>
        /// Built with the parameterless struct constructor, so it holds 0 without passing the
        /// positive-value check.
        /// </summary>
        public static StepDefinitionId NoId { get; } = new StepDefinitionId();

        public static bool operator ==(StepDefinitionId left, StepDefinitionId right) => left.Equals(right);
        /// <summary>
        /// Cross-type equality compares raw numbers, so step id 7 equals workflow id 7 and task id
        /// 7.
        /// </summary>
        public static bool operator ==(StepDefinitionId left, WorkflowDefinitionId right) => left.Equals(right);
        public static bool operator ==(StepDefinitionId left, TaskDefinitionId right) => left.Equals(right);

        public static bool operator !=(StepDefinitionId left, StepDefinitionId right) => !left.Equals(right);
        public static bool operator !=(StepDefinitionId left, WorkflowDefinitionId right) => !left.Equals(right);
        public static bool operator !=(StepDefinitionId left, TaskDefinitionId right) => !left.Equals(right);

        public static bool operator >(StepDefinitionId left, StepDefinitionId right) => left.CompareTo(right) > 0;
        public static bool operator >=(StepDefinitionId left, StepDefinitionId right) => left.CompareTo(right) > -1;
        public static bool operator <(StepDefinitionId left, StepDefinitionId right) => left.CompareTo(right) < 0;
        public static bool operator <=(StepDefinitionId left, StepDefinitionId right) => left.CompareTo(right) < 1;

        public static implicit operator TaskDefinitionId(StepDefinitionId id) => new TaskDefinitionId(id.IdValue);
        /// <summary>
        /// Goes through the validating constructor, so an implicit conversion throws
        /// ArgumentException when the workflow id's integer is zero or negative; the conversion
        /// from a task id below does the same.
        /// </summary>
        public static implicit operator StepDefinitionId(WorkflowDefinitionId workflowDefinitionId) => new StepDefinitionId((Int32)workflowDefinitionId);
        public static implicit operator WorkflowDefinitionId(StepDefinitionId id) => new WorkflowDefinitionId(id.IdValue);
        /// <summary>
        /// Returns the raw value, which is 0 for NoId.
        /// </summary>
        public static implicit operator Int32(StepDefinitionId id) => id.IdValue;
        public static implicit operator StepDefinitionId(TaskDefinitionId taskDefinitionId) => new StepDefinitionId((Int32)taskDefinitionId);

        /// <summary>
        /// Rejects non-positive values with InvalidCastException before the constructor would throw
        /// ArgumentException.
        /// </summary>
        public static explicit operator StepDefinitionId(Int32 idValue)
        {
            if (idValue <= 0)
            {
                throw new InvalidCastException("Cannot cast a value less than or equal to 0.");
            }

            return new StepDefinitionId(idValue);
        }

        public int CompareTo(StepDefinitionId other)
        {
            if (IdValue < other.IdValue)
            {
                return -1;
            }

            return IdValue == other.IdValue ? 0 : 1;
        }

        /// <summary>
        /// A boxed TaskDefinitionId or WorkflowDefinitionId with the same number compares equal;
        /// any other object, null included, gives false.
        /// </summary>
        public override bool Equals(Object obj)
        {
            switch (obj)
            {
                case StepDefinitionId otherWorkflowDefinitionId:
                    return Equals(otherWorkflowDefinitionId);
                case TaskDefinitionId otherTaskDefinitionId:
                    return Equals(otherTaskDefinitionId);
                case WorkflowDefinitionId otherWorkflowDefinitionId:
                    return Equals(otherWorkflowDefinitionId);
                default:
                    return false;
            }
        }

        public bool Equals(StepDefinitionId other) => IdValue == other.IdValue;
        /// <summary>
        /// Casts the other id to Int32 and compares numbers, so this is equality by value across
        /// types.
        /// </summary>
        public bool Equals(TaskDefinitionId other) => (Int32)other == IdValue;
        public bool Equals(WorkflowDefinitionId other) => (Int32)other == IdValue;

        /// <summary>
        /// The hash is the number itself, so equal step ids hash alike.
        /// </summary>
        public override int GetHashCode() => IdValue;

        public override string ToString() => IdValue.ToString();
    }
}
