using System;
using System.Threading;

namespace IXVARO.Dps
{
    /// <summary>
    /// A class used for providing a wait time out for tasks
    /// </summary>
    public sealed class WaitFor<TResult>
    {
        #region Fields
        private readonly TimeSpan _timeout;
        #endregion

        #region Constructors

        public WaitFor(TimeSpan timeout)
        {
            this._timeout = timeout;
        }

        #endregion

        #region Methods
        public TResult Run(Func<TResult> function)
        {
            if (function == null)
            {
                throw new ArgumentNullException("function");
            }

            Object sync = new Object();
            Boolean isCompleted = false;
            Boolean isTimedOut = false;

            WaitCallback watcher = obj =>
            {
                var watchedThread = obj as Thread;

                lock (sync)
                {
                    if (!isCompleted)
                    {
                        Monitor.Wait(sync, this._timeout);
                    }

                    isTimedOut = !isCompleted;
                }

                if (isTimedOut)
                {
                    watchedThread.Abort();
                }
            };

            try
            {
                ThreadPool.QueueUserWorkItem(watcher, Thread.CurrentThread);
                TResult result = function();

                // Completion is marked under the watcher's lock while still inside the try: after
                // this the watcher cannot decide to abort, and an abort it has already decided on
                // is awaited here, so it ends as a timeout rather than in the caller's later code.
                lock (sync)
                {
                    isCompleted = true;

                    if (isTimedOut)
                    {
                        Monitor.Wait(sync);
                    }
                }

                return result;
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();

                throw new TimeoutException(String.Format(
                    "The operation has timed out after {0}.", this._timeout));
            }
            finally
            {
                lock (sync)
                {
                    isCompleted = true;
                    Monitor.Pulse(sync);
                }
            }
        }
        #endregion

        #region Static Methods
        public static TResult Run(TimeSpan timeout, Func<TResult> function)
        {
            return new WaitFor<TResult>(timeout).Run(function);
        }
        #endregion
    }
}
