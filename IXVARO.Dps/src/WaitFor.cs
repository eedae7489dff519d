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
        /// <summary>
        /// Runs the function on the calling thread while a thread pool watcher waits up to the
        /// timeout. If the function has not finished by then, the watcher aborts the caller.
        /// </summary>
        public TResult Run(Func<TResult> function)
        {
            if (function == null)
            {
                throw new ArgumentNullException("function");
            }

            Object sync = new Object();
            Boolean isCompleted = false;

            WaitCallback watcher = obj =>
            {
                var watchedThread = obj as Thread;

                // isCompleted is checked under the lock before waiting, so a Pulse sent before the
                // Wait starts is not lost.
                lock (sync)
                {
                    if (!isCompleted)
                    {
                        Monitor.Wait(sync, this._timeout);
                    }
                }

                if (!isCompleted)
                {
                    watchedThread.Abort();
                }
            };

            try
            {
                ThreadPool.QueueUserWorkItem(watcher, Thread.CurrentThread);
                return function();
            }
            catch (ThreadAbortException)
            {
                // Without ResetAbort, the abort would be raised again at the end of this catch
                // block and would replace the TimeoutException.
                Thread.ResetAbort();

                throw new TimeoutException(String.Format(
                    "The operation has timed out after {0}.", this._timeout));
            }
            finally
            {
                // Marks the call as finished and wakes the watcher early, so it returns without
                // aborting the thread.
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
