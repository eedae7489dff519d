/*
 * Supplies a retry predicate for Function.Retry that allows a fixed number of tries and rejects a
 * limit below one.
 */
using System;

namespace IXVARO.Analytics.Common.Combinators
{
    public class RetryPolicy
    {
        private readonly int _maxTries;

        public RetryPolicy(int maxTries = 5)
        {
            if (maxTries < 1) {
                throw new ArgumentOutOfRangeException("Maximum number of tries must be at least 1 (requested value: " + maxTries, "maxTries");
            }
            _maxTries = maxTries;
        }

        public int MaxTries
        {
            get { return _maxTries; }
        }

        public bool Policy(int tryCount, Exception e)
        {
            // Retry passes the count after incrementing it, so with MaxTries 5 the fifth failure
            // returns false and no sixth try runs.
            return tryCount < MaxTries;
        }
    }
}
