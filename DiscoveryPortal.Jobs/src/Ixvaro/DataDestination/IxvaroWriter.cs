/*
 * Uploads an array of import documents into an IXVARO case, first creating the case folder and
 * case record when the configuration marks it as new. Write may run case creation first, then
 * hands the documents to the repository along with a Progress callback. It then polls until a
 * report marks the batch complete. The callback and the polling loop share the latest progress
 * report, and the callback also sends per-document errors to the job execution log. Running totals
 * persist across Write calls on one instance, so upload events count cumulatively over batches.
 */
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Ixvaro;
using DiscoveryPortal.Ixvaro.Document;
using VELMELIA.Communicator;
using VELMELIA.Logging;
using EdaIntegrationContract;
using Ixvaro.EdaIntegration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DiscoveryPortal.Jobs.Ixvaro.DataDestination;
internal sealed class IxvaroWriter : IIxvaroWriter, IDataWriter<IxvaroImportDocument[]>
{
	private readonly CancellationToken cancellationToken;
	private readonly IxvaroTargetConfiguration configuration;
	private readonly string ftmDbConnectionString;
	private readonly JobDefinitionId jobDefinitionId;
	private readonly IJobExecutionRepository jobExecutionRepository;
	private readonly IIxvaroJobRepository ixvaroRepository;
	/// <summary>
	/// The latest report from the repository; the progress callback writes it and the polling loop
	/// in WriteBatch reads it.
	/// </summary>
	private IxvaroWriterProgress ixvaroWriterProgress;
	/// <summary>
	/// Counts from finished batches only; they are added after each batch completes.
	/// </summary>
	private int totalDocumentsProcessed;
	private long totalBytesProcessed;
	private int totalDocuments;

	public event CaseCreationProgressDelegate CaseCreationProgress;
	public event UploadCompleteDelegate UploadComplete;
	public event UploadProgressDelegate UploadProgress;

	public IxvaroWriter(JobDefinitionId jobDefinitionId, IxvaroTargetConfiguration configuration, IJobExecutionRepository jobExecutionRepository, IIxvaroJobRepository ixvaroRepository, CancellationToken cancellationToken)
	{
		this.jobDefinitionId = jobDefinitionId;
		this.jobExecutionRepository = jobExecutionRepository;
		this.ixvaroRepository = ixvaroRepository;
		this.configuration = configuration;
		this.cancellationToken = cancellationToken;
		// This must run after ixvaroRepository is assigned, because it reads the connection string
		// from it; the string is fetched once and reused for every batch.
		this.ftmDbConnectionString = GetFtmConnectionString();
	}

	public async Task Write(IxvaroImportDocument[] ixvaroDocs)
	{
		var ixvaroCaseId = configuration.IxvaroCaseId;
		string ixvaroCaseName = configuration.CaseName;

		// A new case needs its folder and case record first; the id returned by the repository
		// replaces the configured id, while the configured name is still used.
		if (configuration.IsNewCase)
		{
			string newFullPath = CreateFullCasePath();
			CreateNewCase(newFullPath);
			ixvaroCaseId = ixvaroRepository.AddNewCaseToRepository(newFullPath);
		}

		await WriteBatch(ixvaroCaseId, ixvaroCaseName, ixvaroDocs);
	}

	private string CreateFullCasePath()
	{
		string newFullPath = PathUtils.Combine(configuration.CaseFullPath, configuration.CaseName);
		new DirectoryPath(newFullPath).EnsureExists();
		return newFullPath;
	}

	private void CreateNewCase(string fullPathWithCase)
	{
		// Listeners get true before creation and false afterward; the finally block sends false
		// even when creation throws.
		CaseCreationProgress?.Invoke(true);
		string caseConnectionString = ixvaroRepository.GetCaseConnectionString(configuration.CaseName);
		string managementConnectionString = ixvaroRepository.GetManagementConnectionString();
		try
		{
			var eda = new EdaIntegration();
			ITurboImportIntegration ixvaro = eda.ConnectToTurboImport(managementConnectionString);
			// Creation is skipped when a case with that name already exists, so a repeated run
			// reuses it.
			if (!ixvaro.Cases.CaseExistsByName(configuration.CaseName))
			{
				ixvaro.Cases.Create(configuration.CaseName, fullPathWithCase, string.Empty, string.Empty, true, caseConnectionString);
			}
		}
		catch (Exception ex)
		{
			// Logs and rethrows, so Write stops before registering the case or uploading anything.
			Log.Error($"Could not create IXVARO case with name '{configuration.CaseName}' and path '{configuration.CaseFullPath}'. Exception: {ex.ToLogMessage()}");
			throw;
		}
		finally
		{
			CaseCreationProgress?.Invoke(false);
		}
	}

	private string GetFtmConnectionString() => ixvaroRepository.GetDecryptedFtmConnectionString();

	private string GetNormalizedFolderStructure()
	{
		string folderStructure = configuration.FolderStructure;

		// Ensure the folder structure uses backslashes, not forward-slashes
		if (folderStructure.IndexOf('/') != -1)
		{
			// For example, "/Root//Sub/" becomes "Root\Sub", because empty segments are dropped.
			folderStructure = string.Join("\\", folderStructure.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
		}

		// IXVARO uses the first folder structure element as the input dir, so we have to strip it
		// unless it is a brand new case
		if (!configuration.IsNewCase)
		{
			// For example, "Root\Sub\Leaf" becomes "Sub\Leaf", and a single segment becomes an
			// empty string.
			folderStructure = string.Join("\\", folderStructure.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).Skip(1));
		}

		return folderStructure;
	}

	private void GetProgressUpdate(IxvaroWriterProgress progressUpdate)
	{
		// Every report is stored so the polling loop can see when the batch is done.
		this.ixvaroWriterProgress = progressUpdate;
		if (ixvaroWriterProgress == null || !ixvaroWriterProgress.BatchIsComplete)
		{
			// Intermediate progress is passed on to listeners;
			// totals from earlier batches are added so the count is cumulative.
			UploadProgress?.Invoke(
				totalDocumentsProcessed + progressUpdate.DocumentsProcessed,
				totalBytesProcessed + progressUpdate.BytesProcessed);
		}
		Log.Trace($"Processed {ixvaroWriterProgress.DocumentsProcessed} of {ixvaroWriterProgress.DocumentCount} documents ({ixvaroWriterProgress.PercentComplete:P0}). Bytes processed: {ixvaroWriterProgress.BytesProcessed}. Batch is complete: {ixvaroWriterProgress.BatchIsComplete}");

		// Errors are (identifier, message) pairs; each report that carries any is written to the
		// job's document error log.
		if (!ixvaroWriterProgress.Errors.Any())
		{
			return;
		}

		var jobErrors = ixvaroWriterProgress.Errors.Select(error => new JobDocumentError
		{
			Identifier = error.Item1,
			Message = error.Item2
		}).ToList();
		jobExecutionRepository.LogDocumentError(jobDefinitionId, jobErrors);
	}

	private async ValueTask WriteBatch(IxvaroCaseId ixvaroCaseId, string ixvaroCaseName, IEnumerable<IxvaroImportDocument> ixvaroDocs)
	{
		// Cleared so that a completion flag left over from an earlier batch cannot end the wait
		// early.
		ixvaroWriterProgress = null;
		// Progress<T> runs GetProgressUpdate on the captured synchronization context or the thread
		// pool, not inline inside the repository call.
		var progress = new Progress<IxvaroWriterProgress>(GetProgressUpdate);
		ixvaroRepository.AddDocumentsToIxvaroCase(ixvaroCaseId, ixvaroCaseName, GetNormalizedFolderStructure(), ftmDbConnectionString, ixvaroDocs.ToList(), configuration.TagName, cancellationToken, progress);
		// A null report counts as not complete, so the loop keeps waiting until the first report
		// arrives.
		while (!ixvaroWriterProgress?.BatchIsComplete ?? true)
		{
			if (cancellationToken.IsCancellationRequested)
			{
				cancellationToken.ThrowIfCancellationRequested();
			}

			if (ixvaroWriterProgress != null)
			{
				// Reports only this batch's counts, without the totals from earlier batches.
				UploadProgress?.Invoke(
					ixvaroWriterProgress.DocumentsProcessed,
					ixvaroWriterProgress.BytesProcessed);
			}
			// If cancellation happens during the delay, the wait also ends with an exception.
			await Task.Delay(configuration.CompletionWait, cancellationToken);
		}

		// Running totals are added only after the batch completes, so later progress reports build
		// on them; listeners then get the totals so far as the batch's upload completion.
		totalDocumentsProcessed += ixvaroWriterProgress.DocumentsProcessed;
		totalBytesProcessed += ixvaroWriterProgress.BytesProcessed;
		totalDocuments += ixvaroWriterProgress.DocumentCount;
		UploadComplete?.Invoke(totalDocumentsProcessed, totalBytesProcessed);
	}
}
