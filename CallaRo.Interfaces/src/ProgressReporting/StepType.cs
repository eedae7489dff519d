namespace CallaRo.Interfaces.ProgressReporting;

#pragma warning disable SA1602

using System;

/// <summary>
/// Represents a type of a transfer step.
/// </summary>
public enum StepType
{
    /// <summary>
    /// Represents an internal step that is used internally (TAPI engineers).
    /// </summary>
    Internal = 0,

    /// <summary>
    /// Obsolete, to be removed in future versions. No replacement.
    /// </summary>
    [Obsolete("This step type is deprecated and will not be used in future versions. There is no direct replacement. It is recommended to remove its usage from your code.")]
    Synchronization = 1,

    /// <summary>
    /// Represents transferring step that contains information about a transfer in progress.
    /// </summary>
    Transfer = 2,
}
