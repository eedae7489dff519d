namespace Relativity.TransferApi.Core.Enumeration.Adapters;

using Relativity.TransferApi.Core.Utility.Adapters;
using Relativity.TransferApi.Interfaces.Exceptions;
using Serilog;
using Polly;

/// <summary>
/// Policy that retries an operation when <see cref="EnumerationException"/> occurred.
/// </summary>
internal class EnumerationRetryPolicyAdapter : RetryPolicyAdapterBase
{
    public EnumerationRetryPolicyAdapter(ILogger logger) : base(logger, "enumeration")
    {
    }

    /// <summary>
    /// Only EnumerationException is retried, so a missing path (PathDoesNotExistException) fails at
    /// once.
    /// </summary>
    protected override PolicyBuilder DefinePolicyBuilderHook() =>
        Policy.Handle<EnumerationException>();
}
