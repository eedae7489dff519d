/*
 * Wraps plain int identifiers in separate readonly structs so that task definition, task, task
 * instance, workflow definition and workflow ids cannot be swapped by accident, while each still
 * converts implicitly to int. Every constructor and explicit cast rejects zero and negative values
 * (WorkflowId rejects only negatives), so the default value, whose field is 0, is left free to act
 * as NoId. Equality, hashing, ordering and ToString all work on the wrapped int alone.
 * TaskDefinitionId and WorkflowDefinitionId can also be tested for equality against a
 * StepDefinitionId, by casting it to int.
 */
using System;
using System.Diagnostics;

namespace VELMELIA.WorkflowEngine.Common
{
	[DebuggerDisplay("{" + nameof(IdValue) + "}")]
	public readonly struct TaskDefinitionId :
		IEquatable<TaskDefinitionId>,
		IEquatable<StepDefinitionId>,
		IComparable<TaskDefinitionId>
	{
		/// <summary>
		/// The only state. It is 0 only in the default instance, because the constructor never
		/// stores a value of 0 or less.
		/// </summary>
		private readonly int IdValue;

		public TaskDefinitionId(int taskDefinitionId)
		{
			// Zero is refused along with negatives, so new TaskDefinitionId(0) throws rather than
			// producing something equal to NoId.
			if (taskDefinitionId <= 0)
				throw new ArgumentException("Invalid value was provided: " + taskDefinitionId, nameof(taskDefinitionId));

			this.IdValue = taskDefinitionId;
		}

		/// <summary>
		/// The struct declares no parameterless constructor, so new() yields the default value with
		/// IdValue 0 and skips the validation. NoId therefore sorts below every valid id.
		/// </summary>
		public static TaskDefinitionId NoId { get; } = new();

		public static bool operator ==(TaskDefinitionId left, TaskDefinitionId right) => left.Equals(right);

		/// <summary>
		/// This mixed-type check only compares the two underlying ints. For example,
		/// TaskDefinitionId 5 == a StepDefinitionId that casts to 5 is true.
		/// </summary>
		public static bool operator ==(TaskDefinitionId left, StepDefinitionId right) => left.Equals(right);

		public static bool operator !=(TaskDefinitionId left, StepDefinitionId right) => !left.Equals(right);

		public static bool operator !=(TaskDefinitionId left, TaskDefinitionId right) => !left.Equals(right);

		public static bool operator >(TaskDefinitionId left, TaskDefinitionId right) => left.CompareTo(right) > 0;

		/// <summary>
		/// "&gt; -1" means "&gt;= 0". This holds because CompareTo only ever returns -1, 0 or 1.
		/// </summary>
		public static bool operator >=(TaskDefinitionId left, TaskDefinitionId right) => left.CompareTo(right) > -1;

		public static bool operator <(TaskDefinitionId left, TaskDefinitionId right) => left.CompareTo(right) < 0;

		/// <summary>
		/// "&lt; 1" means "&lt;= 0", which relies on the same -1/0/1 contract as the &gt;=
		/// operator.
		/// </summary>
		public static bool operator <=(TaskDefinitionId left, TaskDefinitionId right) => left.CompareTo(right) < 1;

		/// <summary>
		/// Conversion never fails, so NoId silently becomes 0 wherever an int is expected.
		/// </summary>
		public static implicit operator int(TaskDefinitionId id) => id.IdValue;

		public static explicit operator TaskDefinitionId(int idValue)
		{
			// The cast validates before calling the constructor, so bad input surfaces as
			// InvalidCastException rather than ArgumentException.
			if (idValue <= 0)
				throw new InvalidCastException("Cannot cast a value less than or equal to 0.");

			return new TaskDefinitionId(idValue);
		}

		/// <summary>
		/// Uses plain comparisons instead of subtraction, so the result is always exactly -1, 0 or
		/// 1. The &gt;= and &lt;= operators depend on that.
		/// </summary>
		public int CompareTo(TaskDefinitionId other)
		{
			if (this.IdValue < other.IdValue)
			{
				return -1;
			}
			else if (this.IdValue == other.IdValue)
			{
				return 0;
			}

			return 1;
		}

		public override bool Equals(object? obj)
		{
			// A boxed StepDefinitionId with the same int also counts as equal, and any other type
			// or null gives false.
			if (obj is TaskDefinitionId x)
				return this.Equals(x);
			else if (obj is StepDefinitionId y)
				return this.Equals(y);
			else
				return false;
		}

		public bool Equals(StepDefinitionId other) => (int)other == this.IdValue;

		public bool Equals(TaskDefinitionId other) => this.IdValue == other.IdValue;

		/// <summary>
		/// The hash is the raw int, so equal ids always hash alike, and NoId hashes to 0.
		/// </summary>
		public override int GetHashCode() => this.IdValue;

		public override string? ToString() => this.IdValue.ToString();
	}

	/// <summary>
	/// Same validation, NoId and comparison rules as TaskDefinitionId, but with no cross-type
	/// equality.
	/// </summary>
	[DebuggerDisplay("{" + nameof(IdValue) + "}")]
	public readonly struct TaskId : IEquatable<TaskId>, IComparable<TaskId>
	{
		private readonly int IdValue;

		public TaskId(int taskId)
		{
			if (taskId <= 0)
				throw new ArgumentException("Invalid value was provided: " + taskId, nameof(taskId));

			this.IdValue = taskId;
		}

		/// <summary>
		/// The default value, holding 0, which the constructor would reject.
		/// </summary>
		public static TaskId NoId { get; } = new();

		public static bool operator ==(TaskId left, TaskId right) => left.Equals(right);

		public static bool operator !=(TaskId left, TaskId right) => !left.Equals(right);

		public static bool operator >(TaskId left, TaskId right) => left.CompareTo(right) > 0;

		public static bool operator >=(TaskId left, TaskId right) => left.CompareTo(right) > -1;

		public static bool operator <(TaskId left, TaskId right) => left.CompareTo(right) < 0;

		public static bool operator <=(TaskId left, TaskId right) => left.CompareTo(right) < 1;

		public static implicit operator int(TaskId id) => id.IdValue;

		/// <summary>
		/// Casting 0 or a negative throws InvalidCastException, so (TaskId)0 cannot be used to
		/// reach NoId.
		/// </summary>
		public static explicit operator TaskId(int idValue)
		{
			if (idValue <= 0)
				throw new InvalidCastException("Cannot cast a value less than or equal to 0.");

			return new TaskId(idValue);
		}

		public int CompareTo(TaskId other)
		{
			if (this.IdValue < other.IdValue)
			{
				return -1;
			}
			else if (this.IdValue == other.IdValue)
			{
				return 0;
			}

			return 1;
		}

		public override bool Equals(object? obj)
		{
			if (obj is TaskId x)
				return this.Equals(x);
			else
				return false;
		}

		public bool Equals(TaskId other) => this.IdValue == other.IdValue;

		public override int GetHashCode() => this.IdValue;

		public override string? ToString() => this.IdValue.ToString();
	}

	/// <summary>
	/// Follows the TaskId pattern exactly: values must be positive, and the default value is NoId.
	/// </summary>
	[DebuggerDisplay("{" + nameof(IdValue) + "}")]
	public readonly struct TaskInstanceId : IEquatable<TaskInstanceId>, IComparable<TaskInstanceId>
	{
		private readonly int IdValue;

		public TaskInstanceId(int taskInstanceId)
		{
			if (taskInstanceId <= 0)
				throw new ArgumentException("Invalid value was provided: " + taskInstanceId, nameof(taskInstanceId));

			this.IdValue = taskInstanceId;
		}

		/// <summary>
		/// NoId holds 0 and compares below every constructed TaskInstanceId.
		/// </summary>
		public static TaskInstanceId NoId { get; } = new();

		public static bool operator ==(TaskInstanceId left, TaskInstanceId right) => left.Equals(right);

		public static bool operator !=(TaskInstanceId left, TaskInstanceId right) => !left.Equals(right);

		public static bool operator >(TaskInstanceId left, TaskInstanceId right) => left.CompareTo(right) > 0;

		public static bool operator >=(TaskInstanceId left, TaskInstanceId right) => left.CompareTo(right) > -1;

		public static bool operator <(TaskInstanceId left, TaskInstanceId right) => left.CompareTo(right) < 0;

		public static bool operator <=(TaskInstanceId left, TaskInstanceId right) => left.CompareTo(right) < 1;

		public static implicit operator int(TaskInstanceId id) => id.IdValue;

		public static explicit operator TaskInstanceId(int idValue)
		{
			if (idValue <= 0)
				throw new InvalidCastException("Cannot cast a value less than or equal to 0.");

			return new TaskInstanceId(idValue);
		}

		public int CompareTo(TaskInstanceId other)
		{
			if (this.IdValue < other.IdValue)
			{
				return -1;
			}
			else if (this.IdValue == other.IdValue)
			{
				return 0;
			}

			return 1;
		}

		public override bool Equals(object? obj)
		{
			if (obj is TaskInstanceId x)
				return this.Equals(x);
			else
				return false;
		}

		public bool Equals(TaskInstanceId other) => this.IdValue == other.IdValue;

		public override int GetHashCode() => this.IdValue;

		public override string? ToString() => this.IdValue.ToString();
	}

	/// <summary>
	/// Mirrors TaskDefinitionId, including equality against a StepDefinitionId through its int
	/// value.
	/// </summary>
	[DebuggerDisplay("{" + nameof(IdValue) + "}")]
	public readonly struct WorkflowDefinitionId
		: IEquatable<WorkflowDefinitionId>,
		IEquatable<StepDefinitionId>,
		IComparable<WorkflowDefinitionId>
	{
		private readonly int IdValue;

		public WorkflowDefinitionId(int workflowDefinitionId)
		{
			if (workflowDefinitionId <= 0)
				throw new ArgumentException("Invalid value was provided: " + workflowDefinitionId, nameof(workflowDefinitionId));

			this.IdValue = workflowDefinitionId;
		}

		public static WorkflowDefinitionId NoId { get; } = new();

		public static bool operator ==(WorkflowDefinitionId left, WorkflowDefinitionId right) => left.Equals(right);

		/// <summary>
		/// Only the WorkflowDefinitionId-on-the-left form is declared here.
		/// </summary>
		public static bool operator ==(WorkflowDefinitionId left, StepDefinitionId right) => left.Equals(right);

		public static bool operator !=(WorkflowDefinitionId left, StepDefinitionId right) => !left.Equals(right);

		public static bool operator !=(WorkflowDefinitionId left, WorkflowDefinitionId right) => !left.Equals(right);

		public static bool operator >(WorkflowDefinitionId left, WorkflowDefinitionId right) => left.CompareTo(right) > 0;

		public static bool operator >=(WorkflowDefinitionId left, WorkflowDefinitionId right) => left.CompareTo(right) > -1;

		public static bool operator <(WorkflowDefinitionId left, WorkflowDefinitionId right) => left.CompareTo(right) < 0;

		public static bool operator <=(WorkflowDefinitionId left, WorkflowDefinitionId right) => left.CompareTo(right) < 1;

		public static implicit operator int(WorkflowDefinitionId id) => id.IdValue;

		public static explicit operator WorkflowDefinitionId(int idValue)
		{
			if (idValue <= 0)
				throw new InvalidCastException("Cannot cast a value less than or equal to 0.");

			return new WorkflowDefinitionId(idValue);
		}

		public int CompareTo(WorkflowDefinitionId other)
		{
			if (this.IdValue < other.IdValue)
			{
				return -1;
			}
			else if (this.IdValue == other.IdValue)
			{
				return 0;
			}

			return 1;
		}

		public override bool Equals(object? obj)
		{
			if (obj is WorkflowDefinitionId x)
				return this.Equals(x);
			else if (obj is StepDefinitionId y)
				return this.Equals(y);
			else
				return false;
		}

		public bool Equals(StepDefinitionId other) => (int)other == this.IdValue;

		public bool Equals(WorkflowDefinitionId other) => this.IdValue == other.IdValue;

		public override int GetHashCode() => this.IdValue;

		public override string? ToString() => this.IdValue.ToString();
	}

	/// <summary>
	/// Unlike the other ids, zero is a valid constructed value here.
	/// </summary>
	[DebuggerDisplay("{" + nameof(IdValue) + "}")]
	public readonly struct WorkflowId : IEquatable<WorkflowId>, IComparable<WorkflowId>
	{
		private readonly int IdValue;

		public WorkflowId(int workflowId)
		{
			// Only negatives throw, so new WorkflowId(0) is accepted and equals NoId.
			if (workflowId < 0)
				throw new ArgumentException("Invalid value was provided: " + workflowId, nameof(workflowId));

			this.IdValue = workflowId;
		}

		/// <summary>
		/// Has no initializer, so it is the default value with IdValue 0.
		/// </summary>
		public static WorkflowId NoId { get; }

		/// <summary>
		/// Copied from NoId, so both hold 0 and compare equal; the two cannot be told apart by
		/// value.
		/// </summary>
		public static WorkflowId NotChildWorkflowId { get; } = NoId;

		public static bool operator ==(WorkflowId left, WorkflowId right) => left.Equals(right);

		public static bool operator !=(WorkflowId left, WorkflowId right) => !left.Equals(right);

		public static bool operator >(WorkflowId left, WorkflowId right) => left.CompareTo(right) > 0;

		public static bool operator >=(WorkflowId left, WorkflowId right) => left.CompareTo(right) > -1;

		public static bool operator <(WorkflowId left, WorkflowId right) => left.CompareTo(right) < 0;

		public static bool operator <=(WorkflowId left, WorkflowId right) => left.CompareTo(right) < 1;

		public static implicit operator int(WorkflowId id) => id.IdValue;

		public static explicit operator WorkflowId(int idValue)
		{
			// Matches the constructor: 0 is allowed and only negatives fail.
			if (idValue < 0)
				throw new InvalidCastException("Cannot cast a value less than 0.");

			return new WorkflowId(idValue);
		}

		public int CompareTo(WorkflowId other)
		{
			if (this.IdValue < other.IdValue)
			{
				return -1;
			}
			else if (this.IdValue == other.IdValue)
			{
				return 0;
			}

			return 1;
		}

		public override bool Equals(object? obj)
		{
			if (obj is WorkflowId x)
				return this.Equals(x);
			else
				return false;
		}

		public bool Equals(WorkflowId other) => this.IdValue == other.IdValue;

		public override int GetHashCode() => this.IdValue;

		public override string? ToString() => this.IdValue.ToString();
	}
}
