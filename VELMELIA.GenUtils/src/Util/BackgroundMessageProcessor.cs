/*
 * Runs a caller-supplied handler on queued messages, one at a time, on a dedicated background
 * thread. Producers call AddMessage, which puts items into a blocking queue, and the worker loop
 * in ProcessMessage takes them out in order. The two volatile flags link the threads:
 * continueProcessing stops the loop, and isCurrentlyProcessingMessage together with the queue
 * count tells the Wait methods whether work is still pending. StopProcessing ends intake, gives
 * the worker a short pause, and then disposes the queue. Handler failures and shutdown notices go
 * to the optional error callback.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace VELMELIA.GenUtils.Util
{
    public sealed class BackgroundMessageProcessor<T> : IBackgroundMessageProcessor<T>
    {
        /// <summary>
        /// Milliseconds: the default wait for each queue take, and the polling interval of both
        /// Wait methods.
        /// </summary>
        private const int DefaultTimeout = 250;

        private readonly Action<string> ErrorMessage;

        private readonly Action<T> MessageHandler;

        /// <summary>
        /// Milliseconds the worker blocks on each TryTake before it checks continueProcessing
        /// again.
        /// </summary>
        private readonly int Timeout;

        private Thread backgroundThread;

        private volatile bool continueProcessing = true;

        private volatile bool isCurrentlyProcessingMessage;

        private BlockingCollection<T> messageQueue = new BlockingCollection<T>();

        public BackgroundMessageProcessor(Action<T> messageHandler) : this(messageHandler, DefaultTimeout)
        {
        }

        public BackgroundMessageProcessor(Action<T> messageHandler, int timeout) : this(messageHandler, timeout, null)
        {
        }

        public BackgroundMessageProcessor(Action<T> messageHandler, Action<string> errorMessage) : this(messageHandler, DefaultTimeout, errorMessage)
        {
        }

        public BackgroundMessageProcessor(Action<T> messageHandler, int timeout, Action<string> errorMessage)
        {
            this.MessageHandler = messageHandler;
            this.Timeout = timeout;
            // A missing callback becomes a no-op, so later calls never need a null check.
            this.ErrorMessage = errorMessage ?? delegate { };
            this.messageQueue = new BlockingCollection<T>();
            // The thread is a background thread, so it does not keep the process alive at exit.
            this.backgroundThread = new Thread(this.ProcessMessage);
            this.backgroundThread.IsBackground = true;
            this.backgroundThread.Start();
        }

        public void AddMessage(T message)
        {
            // After StopProcessing, messages are dropped silently instead of being queued.
            if (this.continueProcessing)
            {
                this.messageQueue.Add(message);
            }
        }

        public void StopProcessing()
        {
            this.continueProcessing = false;
            this.ErrorMessage("[BackgroundMessageProcessor] StopProcessing called.");
            // Waits for the shorter of Timeout and 250 ms so the worker's pending TryTake can
            // expire and see the cleared flag. For example, Timeout 1000 sleeps 250 and Timeout
            // 100 sleeps 100.
            Thread.Sleep(this.Timeout > DefaultTimeout ? DefaultTimeout : this.Timeout);

            try
            {
                // The null-conditional lets a second call, such as the one from the worker's catch
                // block, pass harmlessly once the queue is null.
                this.messageQueue?.Dispose();
                this.messageQueue = null;
            }
            catch
            {
            }

            this.backgroundThread = null;
        }

        /// <summary>
        /// The timeout here is measured in seconds, not milliseconds. The method polls every 250 ms
        /// and returns false once more than that many seconds have passed. After StopProcessing the
        /// null queue makes the count check false.
        /// </summary>
        public bool WaitUntilProcessingDone(int timeout = int.MaxValue)
        {
            var startTime = DateTime.Now;

            while (this.isCurrentlyProcessingMessage || this.messageQueue?.Count > 0)
            {
                if ((DateTime.Now - startTime).TotalSeconds > timeout)
                {
                    return false;
                }
                Thread.Sleep(DefaultTimeout);
            }

            return true;
        }

        /// <summary>
        /// Non-blocking counterpart of WaitUntilProcessingDone, with the same seconds-based timeout
        /// and 250 ms polling.
        /// </summary>
        public async Task<bool> WaitUntilProcessingDoneAsync(int timeout = int.MaxValue)
        {
            var startTime = DateTime.Now;

            while (this.isCurrentlyProcessingMessage || this.messageQueue?.Count > 0)
            {
                if ((DateTime.Now - startTime).TotalSeconds > timeout)
                {
                    return false;
                }

                await Task.Delay(DefaultTimeout);
            }

            return true;
        }

        private void ProcessMessage()
        {
            try
            {
                while (this.continueProcessing)
                {
                    if (this.messageQueue.TryTake(out var message, this.Timeout))
                    {
                        // Set only after a successful take, so the Wait methods see the item as
                        // pending between leaving the queue and finishing.
                        this.isCurrentlyProcessingMessage = true;

                        try
                        {
                            this.MessageHandler(message);
                        }
                        catch (Exception ex)
                        {
                            // The loop logs a failing message and moves on to the next one, and
                            // the null-conditional covers null messages.
                            this.ErrorMessage(
                                "[BackgroundMessageProcessor] Error encountered executing message: " +
                                (message?.ToString()) +
                                "; Error: " +
                                ex.Message + Environment.NewLine + ex.StackTrace);
                        }

                        this.isCurrentlyProcessingMessage = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // unable to access the message queue -- shut it down
                this.ErrorMessage(
                    $"[BackgroundMessageProcessor] Error encountered retrieving message.  Ending message processing: {ex}{Environment.NewLine}{ex.StackTrace}");
                // Any failure while taking from the queue, including a queue disposed under the
                // worker, ends the loop for good.
                StopProcessing();
                this.isCurrentlyProcessingMessage = false;
            }
        }
    }
}
