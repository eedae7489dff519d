/*
 * Runs a synchronous or asynchronous delegate again after each exception until it succeeds or a
 * retry predicate declines. Each short overload takes its missing arguments from the static
 * defaults, read at call time, and forwards to one of four full overloads. After a failed attempt
 * the predicate gets the 1-based attempt number and the exception; false rethrows, true logs
 * through the optional callback and waits the milliseconds from waitTime. RetryWhen and WaitFor
 * build these functions, and the defaults allow two attempts 250 ms apart.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace VELMELIA.GenUtils.Util
{
    public static class Retryable
    {
        private const int DefaultAttemptCount = 2;
        private const int DefaultWaitMilliseconds = 250;

        /// <summary>
        /// Shared process-wide by every overload that takes no retryWhen; the setter ignores null
        /// so the default passed to the full overloads is never null.
        /// </summary>
        public static Func<int, Exception, bool> DefaultRetryEvaluator
        {
            get => defaultRetryEvaluator;
            set
            {
                if (value == null) return;
                defaultRetryEvaluator = value;
            }
        }

        /// <summary>
        /// Same null-ignoring rule as DefaultRetryEvaluator, so a default wait function is always
        /// present.
        /// </summary>
        public static Func<int, Exception, int> DefaultWaitTimeProvider
        {
            get => defaultWaitTimeProvider;
            set
            {
                if (value == null) return;
                defaultWaitTimeProvider = value;
            }
        }

        /// <summary>
        /// May be null, in which case retries happen without any log output.
        /// </summary>
        public static Action<string> DefaultLogRetry { get; set; }

        /// <summary>
        /// Attempt 1 fails: 1 &lt; 2, so it retries; attempt 2 fails: 2 &lt; 2 is false, so the
        /// exception is rethrown, giving two attempts in total.
        /// </summary>
        private static Func<int, Exception, bool> defaultRetryEvaluator = RetryWhen.AttemptCountIsLessThan(2);
        private static Func<int, Exception, int> defaultWaitTimeProvider = WaitFor.Milliseconds(250);

        public static void Execute(Action action) =>
            Execute(action, DefaultRetryEvaluator, DefaultWaitTimeProvider, DefaultLogRetry);

        public static TResult Execute<TResult>(Func<TResult> action) =>
            Execute(action, DefaultRetryEvaluator, DefaultWaitTimeProvider, DefaultLogRetry);

        public static void Execute(Action action, Action<string> logRetry) =>
            Execute(action, DefaultRetryEvaluator, DefaultWaitTimeProvider, logRetry);

        public static void Execute(Action action, Func<int, Exception, bool> retryWhen) =>
            Execute(action, retryWhen, DefaultWaitTimeProvider, DefaultLogRetry);

        public static TResult Execute<TResult>(Func<TResult> action, Action<string> logRetry) =>
            Execute(action, DefaultRetryEvaluator, DefaultWaitTimeProvider, logRetry);

        public static TResult Execute<TResult>(Func<TResult> action, Func<int, Exception, bool> retryWhen) =>
            Execute(action, retryWhen, DefaultWaitTimeProvider, DefaultLogRetry);

        public static void Execute(Action action, Func<int, Exception, bool> retryWhen, Func<int, Exception, int> waitTime) =>
            Execute(action, retryWhen, waitTime, DefaultLogRetry);

        public static TResult Execute<TResult>(Func<TResult> action, Func<int, Exception, bool> retryWhen, Func<int, Exception, int> waitTime) =>
            Execute(action, retryWhen, waitTime, DefaultLogRetry);

        /// <summary>
        /// logRetry is the only optional argument; the other three are checked up front so a bad
        /// call fails before the action ever runs.
        /// </summary>
        public static void Execute(Action action, Func<int, Exception, bool> retryWhen, Func<int, Exception, int> waitTime,
            Action<string> logRetry)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            if (retryWhen == null) throw new ArgumentNullException(nameof(retryWhen));
            if (waitTime == null) throw new ArgumentNullException(nameof(waitTime));
            // attempt is the 1-based number of the attempt that just ran. It is passed to retryWhen
            // and waitTime.
            var attempt = 0;

            while (true)
            {
                ++attempt;
                try
                {
                    action();
                    break;
                }
                catch (Exception ex)
                {
                    // A bare throw rethrows the original exception with its stack trace, and the
                    // delegate is not run again.
                    if (!retryWhen(attempt, ex)) throw;
                    if (logRetry != null) logRetry(GetLogMessage(attempt, ex));
                    // Blocks the calling thread. A wait of -1 blocks indefinitely, and any other
                    // negative value throws ArgumentOutOfRangeException out of this catch in place
                    // of the original exception.
                    System.Threading.Thread.Sleep(waitTime(attempt, ex));
                }
            }
        }

        public static TResult Execute<TResult>(Func<TResult> action, Func<int, Exception, bool> retryWhen, Func<int, Exception, int> waitTime,
            Action<string> logRetry)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            if (retryWhen == null) throw new ArgumentNullException(nameof(retryWhen));
            if (waitTime == null) throw new ArgumentNullException(nameof(waitTime));
            var attempt = 0;
            while (true)
            {
                ++attempt;
                try
                {
                    return action();
                }
                catch (Exception ex)
                {
                    if (!retryWhen(attempt, ex)) throw;
                    if (logRetry != null) logRetry(GetLogMessage(attempt, ex));
                    System.Threading.Thread.Sleep(waitTime(attempt, ex));
                }
            }
        }

        /// <summary>
        /// These async wrappers await the full overload inside an async method, so null arguments
        /// come back as a faulted task rather than a synchronous throw.
        /// </summary>
        public static async Task<TResult> ExecuteAsync<TResult>(Func<Task<TResult>> action) => 
            await ExecuteAsync(action, DefaultRetryEvaluator, DefaultWaitTimeProvider, DefaultLogRetry).ConfigureAwait(false);

        public static async Task ExecuteAsync(Func<Task> action) => 
            await ExecuteAsync(action, DefaultRetryEvaluator, DefaultWaitTimeProvider, DefaultLogRetry).ConfigureAwait(false);

        public static async Task<TResult> ExecuteAsync<TResult>(Func<Task<TResult>> action, Action<string> logRetry) => 
            await ExecuteAsync(action, DefaultRetryEvaluator, DefaultWaitTimeProvider, logRetry).ConfigureAwait(false);

        public static async Task ExecuteAsync(Func<Task> action, Action<string> logRetry) => 
            await ExecuteAsync(action, DefaultRetryEvaluator, DefaultWaitTimeProvider, logRetry).ConfigureAwait(false);

        public static async Task<TResult> ExecuteAsync<TResult>(Func<Task<TResult>> action, Func<int, Exception, bool> retryWhen) => 
            await ExecuteAsync(action, retryWhen, DefaultWaitTimeProvider, DefaultLogRetry).ConfigureAwait(false);

        public static async Task ExecuteAsync(Func<Task> action, Func<int, Exception, bool> retryWhen) => 
            await ExecuteAsync(action, retryWhen, DefaultWaitTimeProvider, DefaultLogRetry).ConfigureAwait(false);

        public static async Task<TResult> ExecuteAsync<TResult>(Func<Task<TResult>> action, Func<int, Exception, bool> retryWhen,
            Func<int, Exception, int> waitTime) => 
            await ExecuteAsync(action, retryWhen, waitTime, DefaultLogRetry).ConfigureAwait(false);

        public static async Task ExecuteAsync(Func<Task> action, Func<int, Exception, bool> retryWhen, Func<int, Exception, int> waitTime) => 
            await ExecuteAsync(action, retryWhen, waitTime, DefaultLogRetry).ConfigureAwait(false);

        public static async Task<TResult> ExecuteAsync<TResult>(Func<Task<TResult>> action, Func<int, Exception, bool> retryWhen,
            Func<int, Exception, int> waitTime, Action<string> logRetry)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            if (retryWhen == null) throw new ArgumentNullException(nameof(retryWhen));
            if (waitTime == null) throw new ArgumentNullException(nameof(waitTime));
            var attempt = 0;
            while (true)
            {
                ++attempt;
                try
                {
                    // The catch sees both exceptions thrown synchronously by action() and faults
                    // of the returned task, including OperationCanceledException, which reaches
                    // retryWhen like any other exception.
                    return await action().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    if (!retryWhen(attempt, ex)) throw;
                    logRetry?.Invoke(GetLogMessage(attempt, ex));
                    // Task.Delay frees the thread during the wait, unlike Thread.Sleep in the
                    // synchronous overloads; the rules for -1 and other negative values are the
                    // same.
                    await Task.Delay(waitTime(attempt, ex)).ConfigureAwait(false);
                }
            }
        }

        public static async Task ExecuteAsync(Func<Task> action, Func<int, Exception, bool> retryWhen,
            Func<int, Exception, int> waitTime, Action<string> logRetry)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            if (retryWhen == null) throw new ArgumentNullException(nameof(retryWhen));
            if (waitTime == null) throw new ArgumentNullException(nameof(waitTime));
            var attempt = 0;
            while (true)
            {
                ++attempt;
                try
                {
                    await action().ConfigureAwait(false);
                    break;
                }
                catch (Exception ex)
                {
                    if (!retryWhen(attempt, ex)) throw;
                    logRetry?.Invoke(GetLogMessage(attempt, ex));
                    await Task.Delay(waitTime(attempt, ex)).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// i is the attempt that just failed, so the message names the next one: after attempt 1
        /// fails it reads attempt 2. The StackTrace is captured here, so it shows the retry loop
        /// and its caller, while ex.ToString supplies where the exception arose.
        /// </summary>
        private static string GetLogMessage(int i, Exception ex) => 
            $"Encountered a retryable exception, attempt {(i + 1).ToString()}." + Environment.NewLine + "ERROR: " + ex.ToString() + Environment.NewLine + "CALLER INFORMATION: " + new StackTrace().ToString();
    }

    public static class RetryWhen
    {
        /// <summary>
        /// Never declines, so the loop ends only when the action succeeds.
        /// </summary>
        public static Func<int, Exception, bool> Always() => (i, ex) => true;

        /// <summary>
        /// Allows attemptCount attempts in total; a value of 1 or less means a single attempt with
        /// no retry.
        /// </summary>
        public static Func<int, Exception, bool> AttemptCountIsLessThan(int attemptCount) => (i, ex) => i < attemptCount;
    }

    public static class WaitFor
    {
        /// <summary>
        /// Shared by every Random-based wait function built here.
        /// </summary>
        private static readonly Random RandomProvider = new Random();

        public static Func<int, Exception, int> Milliseconds(int waitTime) => (i, ex) => waitTime;

        /// <summary>
        /// Random.Next excludes maxDelay, so Random(100, 200) waits 100 to 199 ms; minDelay greater
        /// than maxDelay throws when the wait is computed.
        /// </summary>
        public static Func<int, Exception, int> Random(int minDelay, int maxDelay) => (i, ex) => RandomProvider.Next(minDelay, maxDelay);

        /// <summary>
        /// The range grows with the square of the attempt: with minDelay 100, attempt 1 waits
        /// 100–399 ms, attempt 2 400–899 ms, attempt 3 900–1599 ms.
        /// </summary>
        public static Func<int, Exception, int> RandomExponential(int minDelay) => (i, ex) => RandomProvider.Next(i * i * minDelay, (i + 1) * (i + 1) * minDelay);

        /// <summary>
        /// With minDelay 100, attempt 1 waits 100–199 ms and attempt 2 200–299 ms.
        /// </summary>
        public static Func<int, Exception, int> RandomLinear(int minDelay) => (i, ex) => RandomProvider.Next(i * minDelay, (i + 1) * minDelay);
    }
}
