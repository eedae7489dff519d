namespace VELMELIA.WorkflowEngine.Common;

/// <summary>
/// A record of the workflow step info
/// </summary>
[DebuggerDisplay("{DebugIsWorkflowDisplay, nq} {StepName, nq}, StepKey: {StepKey, nq}")]
public sealed class  WorkflowStepInfo : IEquatable<WorkflowStepInfo>
{
    /// <summary>
    /// Multiplier for combining field hashes; the result may overflow, hence unchecked.
    /// </summary>
    private const int HashMultiplier = -1521134295;

    /// <summary>
    /// Gets a value indicating whether or not this is a workflow step or not.
    /// </summary>
    public bool IsWorkflowStep { get; init; }

    /// <summary>
    /// Gets the parent step key or blank if none.
    /// </summary>
    public string ParentStepKey => GetParentKey(StepKey);

    public WorkflowDefinitionId ParentWorkflowDefinitionId { get; init; }

    /// <summary>
    /// Gets a value indicating whether or not the step is blocking or not.
    /// </summary>
    public bool IsBlocking { get; init; } = true;

    /// <summary>
    /// Gets the sequence of the step.
    /// </summary>
    public StepSequence Sequence { get; init; } = StepSequence.NotAStep;

    public StepDefinitionId StepDefinitionId { get; init; }

    public string StepKey { get; init; }

    /// <summary>
    /// Gets the step name. This represents the name of the task (definition) or sub-workflow (definition).
    /// </summary>
    public string StepName { get; init; }

    private string DebugIsWorkflowDisplay => IsWorkflowStep ? "WF  " : "Task";

    /// <summary>
    /// Equality uses only the parent workflow definition and sequence; name, key and flags are not
    /// compared.
    /// </summary>
    public static bool operator ==(WorkflowStepInfo left, WorkflowStepInfo right) => Equals(left, right);

    public static bool operator !=(WorkflowStepInfo left, WorkflowStepInfo right) => !Equals(left, right);

    public override bool Equals(object obj)
    {
        var other = obj as WorkflowStepInfo;
        // Rejects other types and null before comparing fields.
        return other != null && Equals(this, other);
    }

    public bool Equals(WorkflowStepInfo other) => Equals(this, other);

    /// <summary>
    /// Hashes the same two fields Equals compares, so equal steps hash alike.
    /// </summary>
    public override int GetHashCode()
    {
        unchecked
        {
            var hash = -931313604;
            hash = hash * HashMultiplier + ParentWorkflowDefinitionId.GetHashCode();
            hash = hash * HashMultiplier + Sequence.GetHashCode();
            return hash;
        }
    }

    private static bool Equals(WorkflowStepInfo left, WorkflowStepInfo right)
    {
        if (ReferenceEquals(left, right))
        {
            return true;
        }

        if (left is null)
        {
            return false;
        }

        if (right is null)
        {
            return false;
        }

        return left.ParentWorkflowDefinitionId == right.ParentWorkflowDefinitionId && left.Sequence == right.Sequence;
    }

    /// <summary>
    /// Takes everything before the last dash, for example "1-2-3" gives "1-2".
    /// </summary>
    private string GetParentKey(string stepKey)
    {
        if (stepKey is null)
        {
            return string.Empty;
        }

        var position = stepKey.LastIndexOf(Dash);
        // No dash, or a dash at the start, gives an empty parent key.
        if (position < 1)
        {
            return string.Empty;
        }

        return stepKey.Substring(0, position);
    }

    private const string Dash = "-";
}
