/*
 * Calls a function until it returns or a policy stops it, collecting every failure; the policy
 * receives the try count and the latest exception.
 */
using System;
using System.Collections.Generic;

namespace IXVARO.Analytics.Common.Combinators
{
    public static class Function
    {
        public static T Retry<T>(Func<Int32, Exception, bool> policy, Func<T> func)
        {
            var tryCount = 0;
            List<Exception> failures = null;

            bool shouldRetry;
            do
            {
                tryCount++;
                try {
                    return func();
                } catch (Exception e) {
                    if (failures == null) {
                        failures = new List<Exception>();
                    }

                    failures.Add(e);
                    shouldRetry = policy(tryCount, e);
                }
            } while (shouldRetry);
            // This is reached only after the policy returns false, and failures then holds one
            // exception per try, so three failed tries give three inner exceptions.
            throw new AggregateException("Function retry count has been exceeded.  See inner exceptions for underlying error.", failures);
        }
    }
}
