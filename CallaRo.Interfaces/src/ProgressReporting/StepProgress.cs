namespace CallaRo.Interfaces.ProgressReporting
{
	using System;

	/// <summary>
	/// Represents a single step in a migration job.
	/// </summary>
	public sealed record StepProgress
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="StepProgress"/> class.
		/// </summary>
		/// <param name="transferJobId"> Unique identifier of a job.</param>
		/// <param name="name">The name of a step.</param>
		/// <param name="progress">The percentage progress of a step.</param>
		/// <param name="state">The state of a step.</param>
		/// <param name="stepType">The unique type name of a step.</param>
		/// <param name="isVisible">Whether the step is visible.</param>
		public StepProgress(Guid transferJobId, string name, float progress, TransferStepState state, StepType stepType, bool isVisible = false)
		{
			// The range is inclusive, so 0 and 100 are both accepted. An out-of-range value throws
			// before any property is set.
			if (progress < 0 || progress > 100)
			{
				throw new ArgumentOutOfRangeException(nameof(progress), $"Value {progress} is not valid for step progress.");
			}

			// Record equality compares every field, the internal IsVisible included. Two steps
			// that differ only in visibility are not equal.
			this.TransferJobId = transferJobId;
			this.Name = name;
			this.PercentageProgress = progress;
			this.State = state;
			this.StepType = stepType;
			this.IsVisible = isVisible;
		}

		/// <summary>
		/// Gets the unique identifier of a job.
		/// </summary>
		public Guid TransferJobId { get; }

		/// <summary>
		/// Gets the name of a step.
		/// </summary>
		[Obsolete("Use StepType instead.")]
		public string Name { get; }

		/// <summary>
		/// Gets percentage of a step.
		/// </summary>
		public float PercentageProgress { get; }

		/// <summary>
		/// Gets the unique type name of a step.
		/// </summary>
		public StepType StepType { get; }

		/// <summary>
		/// Gets the state of a step.
		/// </summary>
		public TransferStepState State { get; }

		/// <summary>
		/// This is internal, so external callers can set it through the constructor but never read
		/// it back. It defaults to false.
		/// </summary>
		internal bool IsVisible { get; }
	}
}
