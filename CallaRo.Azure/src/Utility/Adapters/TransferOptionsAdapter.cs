/*
 * Extension methods that translate the program's transfer settings into the transfer library's
 * types: retry policy definitions, exclusion policies, overwrite policies and the empty-directory
 * behavior flag. Each one is a pure mapping with no shared state, so they can be called in any
 * order.
 */
using System;
using CallaRo.Interfaces.Options.Policies;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Policies;

namespace CallaRo.Azure.Utility.Adapters
{
    internal static class TransferOptionsAdapter
    {
        public static RetryPolicyDefinition AdaptTransferRetryPolicy(this TransferRetryPolicyDefinition internalTransferRetryPolicy)
        {
            // Each policy type maps to its library counterpart one to one, and the backoff and
            // attempt count are passed on only for linear and exponential policies. Any other type
            // value throws ArgumentOutOfRangeException.
            return internalTransferRetryPolicy.PolicyType switch
            {
                TransferRetryPolicyType.NoRetry =>
                    RetryPolicyDefinition.NoRetryPolicy(),
                TransferRetryPolicyType.Linear =>
                    RetryPolicyDefinition.LinearPolicy(internalTransferRetryPolicy.DeltaBackoff, internalTransferRetryPolicy.MaxAttempts),
                TransferRetryPolicyType.Exponential =>
                    RetryPolicyDefinition.ExponentialPolicy(internalTransferRetryPolicy.DeltaBackoff, internalTransferRetryPolicy.MaxAttempts),
                _ => throw new ArgumentOutOfRangeException(nameof(TransferRetryPolicyDefinition.PolicyType))
            };
        }

        public static Relativity.TransferApi.Interfaces.Policies.IFileExclusionPolicy AdaptExclusionPolicy(this CallaRo.Interfaces.Options.Policies.IFileExclusionPolicy internalPolicy)
        {
            // The no-exclusion policy is replaced by the library's own no-exclusion policy instead
            // of being wrapped in the adapter.
            if (internalPolicy is NoFileExclusionPolicy)
            {
                return new NoPathExclusionPolicy();
            }

            return new FilePathExclusionPolicyAdapter(internalPolicy);
        }

        public static IFileOverwritingPolicy AdaptOverwritePolicy(this IFileOverwritingPolicy customOverwritePolicy, bool shouldOverwrite)
        {
            // A supplied custom policy takes precedence and the flag is then ignored. Only when
            // the custom policy is null does the flag choose: false gives never-overwrite and true
            // gives always-overwrite.
            return customOverwritePolicy ?? shouldOverwrite switch
            {
                false => new NeverOverwritePathPolicy(),
                _  => new AlwaysOverwritePathPolicy()
            };
        }

        public static TransferBehavior AdaptTransferBehavior(this bool skipTransferringEmptyDirectories)
        {
            // True means empty directories are skipped; false means all items, including empty
            // directories, are transferred.
            return skipTransferringEmptyDirectories switch
            {
                false => TransferBehavior.AllItems,
                _ => TransferBehavior.NoEmptyDirectories
            };
        }
    }
}
