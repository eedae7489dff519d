using System.Threading;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;
using DiscoveryPortal.Ixvaro;

namespace DiscoveryPortal.Jobs.IxvaroToRelativity;

/// <summary>Tracks document export progress of a Ixvaro exporter and publishes it through the message bus each time the exporter reports progress.</summary>
internal sealed class ProgressTracker
{
    private readonly JobDefinitionId jobDefinitionId;

    private readonly IMessageBus messageBus;

    private int filesExported;

    /// <summary>Creates a <see cref="ProgressTracker" /> tied to a specific job.</summary>
    public ProgressTracker(JobDefinitionId jobDefinitionId, IMessageBus messageBus)
    {
        this.jobDefinitionId = jobDefinitionId;
        this.messageBus = messageBus;
    }

    /// <summary>Gets the number of files exported so far, as last reported by the exporter's progress and complete events.</summary>
    public int FilesExported
    {
        get { return filesExported; }
    }

    /// <summary>Subscribes this tracker to a Ixvaro exporter's <c>ExportComplete</c> and <c>ExportProgress</c> events.</summary>
    public void Register(IIxvaroExporter ixvaroExporter)
    {
        // Each call adds one more subscription, so registering twice on the same exporter
        // publishes every event twice until unregistered as many times.
        ixvaroExporter.ExportComplete += HandleExportComplete;
        ixvaroExporter.ExportProgress += HandleExportProgress;
    }

    /// <summary>Unsubscribes this tracker from a Ixvaro exporter's events.</summary>
    public void Unregister(IIxvaroExporter ixvaroExporter)
    {
        // Must be given the same exporter instance passed to Register, or the handlers stay
        // attached and keep this tracker alive with it.
        ixvaroExporter.ExportComplete -= HandleExportComplete;
        ixvaroExporter.ExportProgress -= HandleExportProgress;
    }

    /// <summary>
    /// Completion and progress are handled the same way; the final total from the complete event
    /// overwrites any earlier progress total.
    /// </summary>
    private void HandleExportComplete(int newExportCount)
    {
        IncrementFilesExported(newExportCount);
    }

    private void HandleExportProgress(int newExportCount)
    {
        IncrementFilesExported(newExportCount);
    }

    // Atomically updates the running file count and publishes the new total to the message bus; both events route through this method.
    private void IncrementFilesExported(int newExportCount)
    {
        // The exporter reports a running total, not a delta, so the count is replaced rather than
        // added to; a lower total reported later would lower the count.
        Interlocked.Exchange(ref filesExported, newExportCount);
        // The published value is read again from the field after the exchange, so with concurrent
        // events it may be the total set by another event.
        MessageBusExceptions.JobProgress(
            messageBus,
            jobDefinitionId,
            new JobUploadProgress { DocumentsExported = filesExported });
	}
}
