/*
 * Null-guard helpers that run an evaluator only on a non-null input, so chained access can stop at
 * the first null.
 */
using System;

namespace Ixvaro.EdaIntegration
{
    internal static class MonadExtensions
    {
        public static TResult IsNotNull<TInput, TResult>(this TInput o, Func<TInput, TResult> evaluator)
            where TInput : class
            where TResult : class
        {
            // ReferenceEquals ignores any overloaded == on TInput.
            return ReferenceEquals(o, null) ? null : evaluator(o);
        }

        /// <summary>
        /// Unlike IsNotNull, TResult may be a value type, so the caller supplies the result for
        /// null input; for example, s.Return(x =&gt; x.Length, 0) gives 0 for a null s.
        /// </summary>
        public static TResult Return<TInput, TResult>(this TInput o, Func<TInput, TResult> evaluator, TResult failureValue)
            where TInput : class
        {
            return ReferenceEquals(o, null) ? failureValue : evaluator(o);
        }
    }
}
