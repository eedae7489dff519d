using DiscoveryPortal.Domain.Jobs;
using System.Collections.Generic;

namespace DiscoveryPortal.Domain.DataWrangling.Definitions;

/// <summary>
/// Base for the wrangler job progress records. Id is init-only, while Errors, Status and Warnings
/// stay settable so a job's outcome can be updated after the record is built.
/// </summary>
public abstract record WranglerBaseJobDefinition
{
	private string errors = string.Empty;
	private readonly JobDefinitionId id;
	private JobStatusEnum status;
	/// <summary>
	/// Starts as an empty list so a record built without warnings can still be enumerated.
	/// </summary>
	private IEnumerable<string> warnings = new List<string>();

	/// <summary>
	/// Any error messages the job encountered.
	/// </summary>
	public string Errors { get => errors; set => errors = value; }
	/// <summary>
	/// The job's unique identifier.
	/// </summary>
	public JobDefinitionId Id { get => id; init => id = value; }
	/// <summary>
	/// The status of the job.
	/// </summary>
	public JobStatusEnum Status { get => status; set => status = value; }
	/// <summary>
	/// Any warning messages the job generated.
	/// </summary>
	public IEnumerable<string> Warnings { get => warnings; set => warnings = value; }
} // public abstract record WranglerBaseJobDefinition
