/*
 * Runs a Chilkat background task as a .NET Task: it polls the task every 100 ms until it finishes
 * and passes cancellation on to it. Progress log entries go to a tracker that reports only a
 * paired byte count and rate. Error XML can also be flattened to plain text.
 */
using System.Xml.Linq;
using VELMELIA.Logging;
using VELMELIALogger = VELMELIA.Logging.Log;

namespace DiscoveryPortal.DalveVan.Upload;

internal static class ChilkatTaskExtensions
{
    /// <summary>
    /// Joins the text of every error element at any depth with spaces, so errors a and b give "a b"
    /// and none give an empty string.
    /// </summary>
    public static string ParseError(this string lastErrorXml)
    {
        var doc = XDocument.Parse(lastErrorXml);

        var errorElements = doc.Descendants("error");

        var msg = string.Join(" ", errorElements.Select(s => s.Value));

        return msg;
    }

    public static Task MakeAsyncWithProgress(this Chilkat.Task task, CancellationToken cancellationToken, ChilkatProgressDelegate handler = null)
    {
        var tracker = new UploadProgressTracker(handler);

        return Task.Run(() =>
        {
            // A failed earlier call on the task throws its error text before the task is started.
            if (!task.LastMethodSuccess)
            {
                throw new Exception(task.LastErrorText);
            }

            // Progress entries are kept only when a handler exists, so without one the drain loop
            // below never runs.
            task.KeepProgressLog = handler is not null;
            task.Run();
            while (!task.Finished)
            {
                // Cancel asks the Chilkat task to stop, and the following throw ends the wait
                // without waiting for it to finish.
                if (cancellationToken.IsCancellationRequested)
                {
                    task.Cancel();
                }
                cancellationToken.ThrowIfCancellationRequested();

                // Reads and removes entry zero until the log is empty; long.Parse throws on a
                // non-numeric value for either tracked name.
                while (task.KeepProgressLog && task.ProgressLogSize >= 1)
                {
                    var name = task.ProgressInfoName(0);
                    var value = task.ProgressInfoValue(0);
                    VELMELIALogger.Trace($"name: {name}, value: {value}");
#nullable enable
                    switch (name)
                    {
                        case "SendByteCount": tracker.SendByteCount = long.Parse(value); break;
                        case "SendBytesPerSec": tracker.SendBytesPerSec = long.Parse(value); break;
                    }
#nullable disable

                    task.RemoveProgressInfo(0);
                }

                Thread.Sleep(100);
            }

            // A run that finished with a failure surfaces here as an exception.
            if (!task.LastMethodSuccess)
            {
                throw new Exception(task.LastErrorText);
            }
        }, cancellationToken);
    }

    /// <summary>
    /// Setting either value calls TrySend, which reports only when both are set and then clears
    /// both, so count 500 then rate 50 gives one report (500, 50).
    /// </summary>
    public class UploadProgressTracker
    {
        private readonly ChilkatProgressDelegate handler;

        public UploadProgressTracker(ChilkatProgressDelegate handler)
        {
            this.handler = handler;
        }

        public long? SendByteCount
        {
            get => sendByteCount;
            set
            {
                sendByteCount = value;
                if (!value.HasValue)
                {
                    return;
                }

                TrySend();
            }
        }

        public long? SendBytesPerSec
        {
            get => sendBytesPerSec;
            set
            {
                sendBytesPerSec = value;
                if (!value.HasValue)
                {
                    return;
                }

                TrySend();
            }
        }

        private bool CanSend => SendByteCount.HasValue && SendBytesPerSec.HasValue;

        private void TrySend()
        {
            if (!CanSend)
            {
                return;
            }

            var stats = new ChilkatUploadStatistics(sendByteCount.Value, sendBytesPerSec.Value);
            VELMELIALogger.Trace($"{stats}");
            handler?.Invoke(stats);
            sendByteCount = null;
            sendBytesPerSec = null;
        }

        private long? sendByteCount;
        private long? sendBytesPerSec;
    }
}
