/*
 * Streams Relativity documents as an async sequence by fetching them in fixed-size pages through
 * RelativityOneManager.ReadDocuments and mapping each one into a RelativitySourceDocument.
 * GetDocumentsAsync drives the loop. It calls GetBatch with a 1-based start index that grows by
 * BatchSize until a batch comes back empty. GetBatch and UpdateProgress share totalDocCount and
 * currentBatchSize, so a progress report adds the documents already delivered to the finished
 * fraction of the batch in flight. DownloadComplete fires with the final count once the sequence
 * is fully enumerated.
 */
using DiscoveryPortal.Domain.Relativity;
using DiscoveryPortal.Jobs.Ixvaro.DataDestination;
using VELMELIA.Communicator;
using VELMELIA.Logging;
using System.Diagnostics;

namespace DiscoveryPortal.Jobs.Relativity.Source;

internal class RelativityOneReader : IRelativityOneReader
{
  private readonly CancellationToken cancellationToken;

  private readonly RelativityOneSourceConfiguration configuration;
  private readonly RelativityOneManager relativityManager;

  private int currentBatchSize;
  private int totalDocCount;

  public RelativityOneReader(
    RelativityOneSourceConfiguration configuration,
    RelativityOneManager relativityManager,
    CancellationToken cancellationToken)
  {
    this.configuration = configuration;
    this.relativityManager = relativityManager;
    this.cancellationToken = cancellationToken;

    totalDocCount = 0;
  }

  public event DownloadCompleteDelegate DownloadComplete;
  public event DownloadProgressDelegate DownloadProgress;

  public IAsyncEnumerable<RelativitySourceDocument> ReadAll()
  {
    return GetDocumentsAsync();
  }

  private static bool BatchHasDocuments(IEnumerable<RelativitySourceDocument> batch)
  {
    return batch?.Any() ?? false;
  }

  private IReadOnlyCollection<RelativitySourceDocument> GetBatch(int startIndex)
  {
    // Ends the sequence once the start index passes the expected total; with 250 documents and a
    // batch size of 100, the fourth call at index 301 returns an empty list.
    if (startIndex > configuration.DocumentCount)
    {
      return new List<RelativitySourceDocument>();
    }

    // Caps the last page at what remains; for example, DocumentCount 250 and BatchSize 100 give
    // pages of 100, 100, then 50 (250 minus the 200 already read).
    currentBatchSize = configuration.DocumentCount > configuration.BatchSize
      ? Math.Min(configuration.BatchSize, configuration.DocumentCount - totalDocCount)
      : configuration.DocumentCount;

    Log.Info("Starting retrieval of documents from Relativity.");

    var watch = Stopwatch.StartNew();
    var progress = new Progress<int>(UpdateProgress);

    try
    {
      var batch = relativityManager.ReadDocuments(
        configuration.RelativityWorkspaceId,
        configuration.RelativitySearchId,
        currentBatchSize,
        startIndex,
        cancellationToken,
        progress).Select(document => new RelativitySourceDocument(
        new RelativitySourceDocumentIdentifier(document.IdentityField),
        new IxvaroImportDocumentIdentifier(document.IdentityField),
        RelativitySourceDocument.StaticFields)
      { ArtifactId = document.ArtifactId, FileExtension = document.FileExtension, FileName = document.FileName, IdentityField = document.IdentityField, IsPasswordProtected = document.IsPasswordProtected, NativeFileSize = document.NativeFileSize, SourcePath = document.SourcePath, TimeZone = document.TimeZone }).ToList();

      Log.Info($"Created batch of {batch.Count} {nameof(RelativityDocument)}, in {watch.ElapsedMilliseconds}ms");
      totalDocCount += batch.Count;
      return batch;
    }
    catch (Exception exception)
    {
      Log.Trace(
        $"Exception thrown while retrieving documents from Relativity. Execution time: {watch.ElapsedMilliseconds}ms. Exception: {exception.ToLogMessage()}");
      // A failure is logged with the elapsed time and reaches the enumerating caller as one
      // general exception.
      throw new Exception("Unable to download any documents from Relativity.");
    }
  }

  private async IAsyncEnumerable<RelativitySourceDocument> GetDocumentsAsync()
  {
    // Lets the iterator be async even though each batch is fetched synchronously.
    await Task.CompletedTask;

    var startIndex = 1;

    var batch = GetBatch(startIndex);
    while (BatchHasDocuments(batch))
    {
      // Cancellation is checked once per batch, before that batch's documents are yielded.
      cancellationToken.ThrowIfCancellationRequested();

      foreach (var document in batch)
      {
        yield return document;
      }

      startIndex += configuration.BatchSize;

      batch = GetBatch(startIndex);
    }

    DownloadComplete?.Invoke(totalDocCount);
  }

  private void UpdateProgress(int percentComplete)
  {
    // For example, 200 documents delivered and a batch of 50 at 40 percent reports 220.
    var totalDocsDownloaded = totalDocCount + (int)(currentBatchSize * (percentComplete / 100.0));
    DownloadProgress?.Invoke(totalDocsDownloaded);
    Log.Trace($"Downloaded {totalDocsDownloaded} documents.");
  }
}
