/*
 * Retry policy, logged under the name "singleEnumeration", that handles every Exception type,
 * unlike the enumeration policy, which handles only EnumerationException.
 */
namespace Relativity.TransferApi.Core.Enumeration.Adapters;

using System;
using Relativity.TransferApi.Core.Utility.Adapters;
using Serilog;
using Polly;

internal class SingleEnumerationRetryPolicyAdapter : RetryPolicyAdapterBase
{
    public SingleEnumerationRetryPolicyAdapter(ILogger logger) : base(logger, "singleEnumeration")
    {
    }

    protected override PolicyBuilder DefinePolicyBuilderHook() =>
        Policy.Handle<Exception>();
}
