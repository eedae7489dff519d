/*
 * Tracks how many messages have been written to the destination mailbox that the output-PST
 * creator is currently working on, as reported by each status update.
 */
using System;
using Data.Wrangler.API.Common;
using Data.Wrangler.API.Interfaces.Monitors;
using Data.Wrangler.API.Status;
using DiscoveryPortal.Domain.DataWrangling.Progress;
using VELMELIA.Logging;

namespace DiscoveryPortal.Infrastructure.DataWrangling.Monitors
{
    public class CreateOutputPstProgressMonitor : ICreateOutputPstProgressMonitor
    {
        public int CompletedMessages { get; private set; }

        /// <summary>
        /// The final status goes through the same path as interim updates.
        /// </summary>
        public void SetCompletedStatus(CreatorStatus status)
        {
            UpdateStatus(status);
        }

        public void Started()
        {
        }

        public void UpdateStatus(CreatorStatus status)
        {
            var destinationMailboxName = status.CurrentDestinationMailboxName;
            try
            {
                // A null entry for the mailbox gives 0. If the lookup throws, the error is logged
                // and CompletedMessages keeps its previous value.
                CompletedMessages = status.InputDetails[destinationMailboxName]?.MessagesWritten ?? 0;
            }
            catch (Exception exception)
            {
                Log.Error($"CreateOutputFilesProgressMonitor.UpdateStatus(). Exception was thrown: {exception.ToLogMessage()}");
            }
        }
    }
}
