/*
 * Runs a function on a task that another caller can stop. Abort cancels the token, and the
 * registration made inside the task then calls Thread.Abort on the worker thread. Any exception,
 * an abort included, is stored in ThreadException and makes the task's result false. Completed is
 * set in a finally block on every path through the task body.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Production.Imaging.FileHandlers
{
    /// <summary>
    /// Starts a task with a thread that can be aborted
    /// </summary>
    class HardAborter
    {
        /// <summary>
        /// This is the signal we will send to abort.
        /// </summary>
        CancellationTokenSource Canceller { get; set; }

        public bool Completed { get; private set; }

        public bool WasAborted { get; private set; }

        public Exception ThreadException { get; private set; }

        Task<object> Worker { get; set; }

        public void Start(Func<object> DoFunc)
        {
            WasAborted = false;
            Canceller = new CancellationTokenSource();
            Worker = Task.Factory.StartNew(() =>
            {
                try
                {
                    // Disposing the registration when DoFunc returns keeps a later Abort from
                    // reaching the thread.
                    using (var reg = Canceller.Token.Register(Thread.CurrentThread.Abort))
                    {
                        return DoFunc.Invoke();
                    }
                }
                catch (ThreadAbortException ex)
                {
                    WasAborted = true;
                    ThreadException = ex;
                    return false;
                }
                catch (Exception ex)
                {
                    ThreadException = ex;
                    return false;
                }
                finally
                {
                    Completed = true;
                }
            }, Canceller.Token);
        }

        public void Abort()
        {
            Canceller.Cancel();
        }
    }
}
