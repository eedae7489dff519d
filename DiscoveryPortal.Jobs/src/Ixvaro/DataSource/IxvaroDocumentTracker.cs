using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Ixvaro;
using DiscoveryPortal.Ixvaro.Document;
using VELMELIA.Communicator;

namespace DiscoveryPortal.Jobs.Ixvaro.DataSource;

/// <summary>
/// Keeps, for one job run, which documents of the export are known, which count as already
/// uploaded (left out of later batches) and which were handed to the pipeline, so no document is
/// sent twice.
/// </summary>
internal sealed class IxvaroDocumentTracker
{
    private readonly JobDefinitionId jobDefinitionId;
    private readonly IxvaroDataSourceConfiguration configuration;
    private readonly Dictionary<IxvaroDocumentId, IxvaroDocumentDefinition> documents = new();
    private readonly HashSet<IxvaroDocumentId> uploaded = new();
    private readonly Dictionary<IxvaroDocumentId, IxvaroExportDocumentIdentifier> submitted = new();

    public IxvaroDocumentTracker(JobDefinitionId jobDefinitionId, IxvaroDataSourceConfiguration configuration)
    {
        this.jobDefinitionId = jobDefinitionId;
        this.configuration = configuration;
    }

    public void Add(IxvaroDocumentDefinition document)
    {
        documents[document.Id] = document;
    }

    /// <summary>
    /// Marks every known document as uploaded except those named in retryables, which stay open
    /// for processing.
    /// </summary>
    public void FlagAllDocumentsAsUploaded(IReadOnlyCollection<IDocumentIdentifier> retryables)
    {
        foreach (var id in documents.Keys)
        {
            if (!retryables.Contains(new IxvaroExportDocumentIdentifier(id.ToString())))
            {
                uploaded.Add(id);
            }
        }
    }

    public IReadOnlyCollection<IxvaroDocumentId> GetIgnoredIds() => uploaded.ToList();

    public bool CanProcess(IxvaroExportDocument document)
        => !uploaded.Contains(document.Id) && !submitted.ContainsKey(document.Id);

    public void Submitted(IxvaroExportDocument document, IxvaroExportDocumentIdentifier identity)
    {
        submitted[document.Id] = identity;
    }
}
