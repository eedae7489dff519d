/*
 * Streams Relativity documents in batches through an async iterator. GetBatch pages
 * RelativityManager from a start index that grows by the configured batch size, and maps each
 * record into a RelativitySourceDocument keyed by its IdentityField. GetBatch, UpdateProgress and
 * the iterator share totalDocCount and currentBatchSize, so each progress report is the documents
 * already counted plus a share of the batch in flight.
 */
using VELMELIA.Communicator;
using VELMELIA.Logging;

using DiscoveryPortal.Domain.Relativity;
using DiscoveryPortal.Jobs.Ixvaro.DataDestination;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace DiscoveryPortal.Jobs.Relativity.Source
{
	internal class RelativityReader : IRelativityReader
	{
		private readonly CancellationToken cancellationToken;
		private readonly RelativityOneSourceConfiguration configuration;
		private readonly RelativityManager relativityManager;
		private int currentBatchSize;
		private int totalDocCount;

		public event DownloadCompleteDelegate DownloadComplete;

		public event DownloadProgressDelegate DownloadProgress;

		public RelativityReader(RelativityOneSourceConfiguration configuration, RelativityManager relativityManager, CancellationToken cancellationToken)
		{
			this.configuration = configuration;
			this.relativityManager = relativityManager;
			this.cancellationToken = cancellationToken;

			totalDocCount = 0;
		}

		public IAsyncEnumerable<RelativitySourceDocument> ReadAll() => GetDocumentsAsync();

		private static bool BatchHasDocuments(IEnumerable<RelativitySourceDocument> batch)
		{
			return batch != null && batch.Any();
		}

		private IReadOnlyCollection<RelativitySourceDocument> GetBatch(int startIndex)
		{
			// Once the start index passes DocumentCount, an empty list is returned, and that ends
			// the loop in GetDocumentsAsync.
			if (startIndex > configuration.DocumentCount) { return new List<RelativitySourceDocument>(); }

			// Example with DocumentCount 250 and BatchSize 100: calls at 1, 101 and 201 request
			// 100, 100 and min(100, 250-200)=50, and the call at 301 returns empty.
			currentBatchSize = (configuration.DocumentCount > configuration.BatchSize)
				? Math.Min(configuration.BatchSize, configuration.DocumentCount - totalDocCount)
				: configuration.DocumentCount;
			Log.Info("Starting retrieval of documents from Relativity.");

			Stopwatch sw = Stopwatch.StartNew();

			Progress<int> progress = new Progress<int>(UpdateProgress);

			try
			{
				List<RelativitySourceDocument> documents = relativityManager
					.ReadDocuments(configuration.RelativityWorkspaceId, configuration.RelativitySearchId, currentBatchSize, startIndex, cancellationToken, progress)
					.Select(document => new RelativitySourceDocument(
						new RelativitySourceDocumentIdentifier(document.IdentityField),
						new IxvaroImportDocumentIdentifier(document.IdentityField),
						RelativitySourceDocument.StaticFields
					)
					{
						ArtifactId = document.ArtifactId,
						FileExtension = document.FileExtension,
						FileName = document.FileName,
						IdentityField = document.IdentityField,
						IsPasswordProtected = document.IsPasswordProtected,
						NativeFileSize = document.NativeFileSize,
						SourcePath = document.SourcePath,
						TimeZone = document.TimeZone
					}).ToList();

				Log.Info($"Created batch of {documents.Count} {nameof(RelativityDocument)}, in {sw.ElapsedMilliseconds}ms");

				// Counted only after the whole batch is built; UpdateProgress adds the in-flight
				// share on top of this.
				totalDocCount += documents.Count;

				return documents;
			}
			catch (Exception ex)
			{
				// The original exception's details go only to the trace log; the caller receives a
				// new exception with a fixed message.
				Log.Trace($"Exception thrown while retrieving documents from Relativity. Execution time: {sw.ElapsedMilliseconds}ms. Exception: {ex.ToLogMessage()}");

				throw new Exception($"Unable to download any documents from Relativity.");
			}
		}

		private async IAsyncEnumerable<RelativitySourceDocument> GetDocumentsAsync()
		{
			// Gives the async iterator an await; all paging below runs synchronously.
			await Task.CompletedTask;

			int startId = 1;
			IReadOnlyCollection<RelativitySourceDocument> documents = GetBatch(startId);

			while (BatchHasDocuments(documents))
			{
				// Checked once per batch, before any of its documents are yielded.
				cancellationToken.ThrowIfCancellationRequested();

				foreach (RelativitySourceDocument document in documents)
				{
					yield return document;
				}

				// Advances by the configured size even when a batch returned fewer documents.
				startId += configuration.BatchSize;
				documents = GetBatch(startId);
			}

			// Not reached if the consumer stops enumerating early or a batch throws.
			DownloadComplete?.Invoke(totalDocCount);
		}

		private void UpdateProgress(int percentComplete)
		{
			// Example: 100 counted and a batch of 100 at 50 percent gives 150.
			int totalProgress = totalDocCount + (int)(currentBatchSize * (percentComplete / 100.0));
			DownloadProgress?.Invoke(totalProgress);

			Log.Trace($"Downloaded {totalProgress} documents.");
		}
	}
}
