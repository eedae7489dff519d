namespace CallaRo.Interfaces.Options.Policies;

/// <summary>
/// Represents a type of transfer retry policy.
/// </summary>
public enum TransferRetryPolicyType
{
    /// <summary>
    /// No policy, meaning no retries.
    /// </summary>
    NoRetry,

    /// <summary>
    /// Linear scaling.
    /// </summary>
    Linear,

    /// <summary>
    /// Exponential scaling.
    /// </summary>
    Exponential,
}
