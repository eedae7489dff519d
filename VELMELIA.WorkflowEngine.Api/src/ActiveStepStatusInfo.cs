using System.Diagnostics;

using VELMELIA.WorkflowEngine.Common;

namespace VELMELIA.WorkflowEngine.Api;

/// <summary>
/// Gives the status from the live runtime workflow processing about a step, for any matches to the input pattern.
/// </summary>
[DebuggerDisplay("{Activity, nq}, {StepKey, nq}, {Status, nq}")]
public sealed class ActiveStepStatusInfo
{
    /// <summary>
    /// Gets the activity name of the step.  This is the same value used for the client and processor pattern inputs.
    /// </summary>
    public string Activity => StepInfo.StepName;

    /// <summary>
    /// Gets the step definition unique identifier as a text value.
    /// This is the same value used for the client and processor pattern inputs.
    /// </summary>
    public string Identifier => StepInfo.StepDefinitionId.ToString();

    /// <summary>
    /// Gets a value indicating whether the step is actually done in the workflow.
    /// </summary>
    public bool IsCompleted { get; set; }

    /// <summary>
    /// Gets or sets a simple status description of the step.
    /// </summary>
    public string Status { get; set; }

    /// <summary>
    /// Gets or sets any extra text about the status that can be good to get as a little more info (like an error message).
    /// </summary>
    public string StatusComment { get; set; }

    /// <summary>
    /// Gets the original step definition information.
    /// </summary>
    public WorkflowStepInfo StepInfo { get; init; }

    /// <summary>
    /// Gets a unique identifier about the step that can be used as a key.
    /// </summary>
    private string StepKey => StepInfo?.StepKey ?? string.Empty;
}
