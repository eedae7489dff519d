/*
 * Builds Polly retry policies, sync or async, from a RetryPolicyDefinition. A subclass supplies
 * the PolicyBuilder through DefinePolicyBuilderHook, which fixes which exceptions count as
 * retryable. The base picks no-op, fixed-delay or growing-delay retry from the definition's
 * PolicyType. Each retry is logged under the activity name passed to the constructor. Each retry
 * also writes its count into the Polly Context under "retryCount", so code run inside the policy
 * can read how many retries have happened.
 */
using System;
using Polly;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Interfaces.Policies;
using Serilog;

namespace Relativity.TransferApi.Core.Utility.Adapters
{
    internal abstract class RetryPolicyAdapterBase
    {
        private readonly string _activityName;
        private readonly ILogger _logger;

        /// <summary>
        /// Called once per Adapt call, before the policy type is checked. It is called even for
        /// NoRetry, where the builder is then unused.
        /// </summary>
        protected abstract PolicyBuilder DefinePolicyBuilderHook();

        protected RetryPolicyAdapterBase(ILogger logger, string activityName)
        {
            _logger = logger;
            _activityName = activityName;
        }

        public IAsyncPolicy AdaptToAsyncPolicy(RetryPolicyDefinition policyDefinition)
        {
            // Unknown PolicyType values fall through to ArgumentOutOfRangeException. This happens
            // only after the hook has already run.
            PolicyBuilder policyBuilder = DefinePolicyBuilderHook();

            switch (policyDefinition.PolicyType)
            {
                case RetryPolicyType.NoRetry:
                    return CreateAsyncNoRetry();
                    
                case RetryPolicyType.Linear:
                    return CreateAsyncLinear(policyBuilder, policyDefinition);
                    
                case RetryPolicyType.Exponential:
                    return CreateAsyncExponential(policyBuilder, policyDefinition);
                
                default:
                    throw new ArgumentOutOfRangeException(nameof(policyDefinition));
            }
        }
        
        public ISyncPolicy AdaptToSyncPolicy(RetryPolicyDefinition policyDefinition)
        {
            PolicyBuilder policyBuilder = DefinePolicyBuilderHook();
            
            switch (policyDefinition.PolicyType)
            {
                case RetryPolicyType.NoRetry:
                    return CreateSyncNoRetry();
                    
                case RetryPolicyType.Linear:
                    return CreateSyncLinear(policyBuilder, policyDefinition);
                    
                case RetryPolicyType.Exponential:
                    return CreateSyncExponential(policyBuilder, policyDefinition);
                
                default:
                    throw new ArgumentOutOfRangeException(nameof(policyDefinition));
            }
        }

        /// <summary>
        /// NoRetry maps to a Polly no-op policy, so the action runs once and its exceptions pass
        /// straight through.
        /// </summary>
        private static IAsyncPolicy CreateAsyncNoRetry() => Policy.NoOpAsync();
        
        private static ISyncPolicy CreateSyncNoRetry() => Policy.NoOp();

        /// <summary>
        /// MaxAttempts is passed to Polly as the retry count, so the action can run up to
        /// MaxAttempts + 1 times in total. Each wait is the same DeltaBackoff.
        /// </summary>
        private IAsyncPolicy CreateAsyncLinear(PolicyBuilder policyBuilder, RetryPolicyDefinition policyDefinition)
        {
            return policyBuilder.WaitAndRetryAsync(policyDefinition.MaxAttempts,
                retryAttempt =>
                {
                    // Logging happens inside the sleep-duration callback. Polly calls it once per
                    // retry, before the wait, so each retry is logged exactly once and before the
                    // delay.
                    LogRetry(retryAttempt);
                    return policyDefinition.DeltaBackoff;
                },
                (response, delay, retryCount, context) => { context["retryCount"] = retryCount; });
        }
        
        private ISyncPolicy CreateSyncLinear(PolicyBuilder policyBuilder, RetryPolicyDefinition policyDefinition)
        {
            return policyBuilder.WaitAndRetry(policyDefinition.MaxAttempts,
                retryAttempt =>
                {
                    LogRetry(retryAttempt);
                    return policyDefinition.DeltaBackoff;
                },
                (response, delay, retryCount, context) => { context["retryCount"] = retryCount; });
        }

        /// <summary>
        /// The delay grows as DeltaBackoff in seconds raised to the retry number. With a 2-second
        /// delta, retries 1, 2 and 3 wait 2, 4 and 8 seconds.
        /// </summary>
        private IAsyncPolicy CreateAsyncExponential(PolicyBuilder policyBuilder, RetryPolicyDefinition policyDefinition)
        {
            return policyBuilder.WaitAndRetryAsync(policyDefinition.MaxAttempts,
                retryAttempt =>
                {
                    LogRetry(retryAttempt);
                    return TimeSpan.FromSeconds(Math.Pow(policyDefinition.DeltaBackoff.TotalSeconds, retryAttempt));
                },
                (response, delay, retryCount, context) => { context["retryCount"] = retryCount; });
        }
        
        /// <summary>
        /// Sync twin of CreateAsyncExponential, with the same delay formula and the same logging.
        /// </summary>
        private ISyncPolicy CreateSyncExponential(PolicyBuilder policyBuilder, RetryPolicyDefinition policyDefinition)
        {
            return policyBuilder.WaitAndRetry(policyDefinition.MaxAttempts,
                retryAttempt =>
                {
                    LogRetry(retryAttempt);
                    return TimeSpan.FromSeconds(Math.Pow(policyDefinition.DeltaBackoff.TotalSeconds, retryAttempt));
                },
                (response, delay, retryCount, context) => { context["retryCount"] = retryCount; });
        }

        /// <summary>
        /// ActivityName and RetryAttempt are attached as structured properties as well as being in
        /// the message text.
        /// </summary>
        private void LogRetry(int retryAttempt)
        {
            _logger.ForContext(LoggerProperty.ActivityName, _activityName)
                .ForContext(LoggerProperty.RetryAttempt, retryAttempt)
                .Information($"Retrying {_activityName}. Attempt: {retryAttempt}.");
        }
    }
}
