namespace Relativity.Import.V1.Models
{
	/// <summary>
	/// The values are spaced with gaps, so ordering or range checks must use the numbers, not the
	/// declaration order; stored or serialized states depend on them staying unchanged.
	/// </summary>
	public enum ImportState
	{
		/// <summary>
		/// Import job has not been scheduled, i.e. List page
		/// </summary>
		Unknown = 0,
		/// <summary>
		/// When an import job is created, it will be created with this state
		/// </summary>
		New = 10,
		/// <summary>
		/// After an import job is saved and
		///  all of it's dependent fields are populated, it will be in this state
		/// </summary>
		Configured = 13,
		/// <summary>
		/// When a user has taken an action that puts an import job
		///  into an unexpected state, it will be put in this state until the issue is resolved
		/// </summary>
		InvalidConfiguration = 16,
		/// <summary>
		/// Signifies that an import job is ready to be processed.
		///  This state should represent immediate import
		/// </summary>
		Idle = 20,
		/// <summary>
		/// When an import job is queued up to be processed later, this state is set
		/// </summary>
		Scheduled = 22,
		/// <summary>
		/// An import job that is actively being imported is in this state
		/// </summary>
		Inserting = 25,
		/// <summary>
		/// An import job that has finished importing, but is waiting for its completion script to be executed is in this state
		/// V2 - This is for scheduled
		/// </summary>
		PendingCompletion_Scheduled = 26,
		/// <summary>
		/// An import job that has finished importing, but is waiting for its completion script to be executed is in this state
		/// V2 - This is for immediate
		/// </summary>
		PendingCompletion_Inserting = 27,
		/// <summary>
		/// A scheduled import job that has invoked pausing is in this state
		/// </summary>
		Paused = 29,
		/// <summary>
		/// A user action put the job into this state
		/// </summary>
		Canceled = 30,
		/// <summary>
		/// When an import job completed, but is unable to satisfy its operations precondition,
		///  it will be put in this state
		/// </summary>
		Failed = 40,
		/// <summary>
		/// After a job successfully completes, it will be put into this state
		/// </summary>
		Completed = 50
	}
}
