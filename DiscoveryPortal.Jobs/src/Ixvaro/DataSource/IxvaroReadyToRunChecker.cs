/*
 * Decides whether an IXVARO-to-Relativity job can start by checking the state of its export, and
 * publishes a waiting status for the job on the message bus in every case. A complete export
 * returns true. A pending or still-running export returns false. A failed export throws once its
 * failure status has been published.
 */
using System;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;
using DiscoveryPortal.Ixvaro;
using VELMELIA.Logging;

namespace DiscoveryPortal.Jobs.Ixvaro.DataSource
{
    internal sealed class IxvaroReadyToRunChecker : IIxvaroReadyToRun
    {
        private readonly IIxvaroJobRepository ixvaroRepository;
        private readonly IMessageBus messageBus;

        public IxvaroReadyToRunChecker(
            IIxvaroJobRepository ixvaroRepository,
            IMessageBus messageBus)
        {
            this.ixvaroRepository = ixvaroRepository;
            this.messageBus = messageBus;
        }

        public bool ReadyToRun(JobDefinitionId jobDefinitionId, IxvaroCaseId ixvaroCaseId, IxvaroExportId ixvaroExportId)
        {
            var export = ixvaroRepository.GetExport(ixvaroCaseId, ixvaroExportId);

            string waitingMessage;
            switch (export.State)
            {
                // Only this case reports export.FileCount and returns early. Every other state
                // falls through to the shared status below, which reports export.Documents
                // instead.
                case ExportState.Complete:
                    Log.Info($"IXVARO export {export.ExportId} has completed, job is now ready to run");
                    var completed = new JobWaitingExternalStatus
                    {
                        WaitingMessage = "IXVARO export completed, waiting for job to start",
                        DocumentCount = export.FileCount
                    };
                    MessageBusExceptions.JobWaitingForExternal(messageBus, jobDefinitionId, completed);
                    return true;
                case ExportState.Pending:
                    waitingMessage = "Waiting for IXVARO export to start";
                    break;
                case ExportState.ExceptionOccurred:
                    waitingMessage = "Cannot start IXVARO to Relativity job, IXVARO export failed.";
                    break;
                // Any state not named above is reported as still running, and the method returns
                // false.
                default:
                    waitingMessage = "Waiting for IXVARO export to complete";
                    break;
            }

            var waiting = new JobWaitingExternalStatus
            {
                WaitingMessage = waitingMessage,
                DocumentCount = export.Documents
            };
            MessageBusExceptions.JobWaitingForExternal(messageBus, jobDefinitionId, waiting);

            // The failure status is published before the throw, so the job's status carries the
            // failure message, which is also the exception message.
            if (export.State != ExportState.ExceptionOccurred)
            {
                return false;
            }

            Log.Warning($"IXVARO export {export.ExportId} failed");
            throw new InvalidOperationException(waitingMessage);
        }
    }
}
