/*
 * Extension methods on IMessageBus that give each job and document event its own call. Each method
 * wraps its arguments in the matching message record and sends it. Callers therefore report
 * lifecycle changes with one line, for example messageBus.JobStarted(id), instead of building the
 * message themselves. The JobAborted and JobCancelled message types sent here are among those that
 * JobCancellationTokenManager listens for to cancel a job's token.
 */
using System;
using System.Collections.Generic;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;
using VELMELIA.Communicator;

namespace DiscoveryPortal.Jobs;

internal static class MessageBusExceptions
{
    /// <summary>
    /// The collection of errors is handed to the DocumentsErrored message as given. This method
    /// does no filtering and no empty check.
    /// </summary>
    public static void DocumentError(this IMessageBus messageBus, JobDefinitionId id, IEnumerable<DocumentError> errors)
    {
        messageBus.SendMessage(new DocumentsErrored(id, errors));
    }

    public static void DocumentsUploaded(this IMessageBus messageBus, JobDefinitionId id,
        IEnumerable<IDocumentIdentifier> uploadedDocumentIdentifiers)
    {
        messageBus.SendMessage(new DocumentsUploaded(id, uploadedDocumentIdentifiers));
    }

    /// <summary>
    /// Sending this triggers the same token cancellation as JobCancelled for any listener that
    /// handles both message types.
    /// </summary>
    public static void JobAborted(this IMessageBus messageBus, JobDefinitionId id)
    {
        messageBus.SendMessage(new JobAborted(id));
    }

    public static void JobCancelled(this IMessageBus messageBus, JobDefinitionId id)
    {
        messageBus.SendMessage(new JobCancelled(id));
    }

    public static void JobCompleted(this IMessageBus messageBus, JobDefinitionId id)
    {
        messageBus.SendMessage(new JobCompleted(id));
    }

    public static void JobCreated(this IMessageBus messageBus, JobDefinition job, JobConfiguration configuration)
    {
        messageBus.SendMessage(new JobCreated(job, configuration));
    }

    /// <summary>
    /// The exception object itself travels in the message, so listeners receive the original
    /// exception rather than a text summary.
    /// </summary>
    public static void JobFailed(this IMessageBus messageBus, JobDefinitionId id, Exception exception)
    {
        messageBus.SendMessage(new JobFailed(id, exception));
    }

    public static void JobProgress(this IMessageBus messageBus, JobDefinitionId id, JobUploadProgress progress)
    {
        messageBus.SendMessage(new JobProgress(id, progress));
    }

    public static void JobStarted(this IMessageBus messageBus, JobDefinitionId id)
    {
        messageBus.SendMessage(new JobStarted(id));
    }

    /// <summary>
    /// The status argument tells listeners what external condition the job is waiting on.
    /// </summary>
    public static void JobWaitingForExternal(this IMessageBus messageBus, JobDefinitionId id, JobWaitingExternalStatus status)
    {
        messageBus.SendMessage(new JobWaitingForExternal(id, status));
    }

    public static void LicensingFailure(this IMessageBus messageBus, JobDefinitionId id)
    {
        messageBus.SendMessage(new LicensingFailure(id));
    }

    /// <summary>
    /// The count passed here is the number of exported documents.
    /// </summary>
    public static void IxvaroExportComplete(this IMessageBus messageBus, JobDefinitionId id, int exportedDocumentCount)
    {
        messageBus.SendMessage(new IxvaroExportComplete(id, exportedDocumentCount));
    }

    /// <summary>
    /// Despite the "files" in its name, the value sent is the batch total supplied by the caller.
    /// </summary>
    public static void IxvaroExportTotalFilesExpected(this IMessageBus messageBus, JobDefinitionId id, int totalBatches)
    {
        messageBus.SendMessage(new IxvaroExportTotalFilesExpected(id, totalBatches));
    }
}
