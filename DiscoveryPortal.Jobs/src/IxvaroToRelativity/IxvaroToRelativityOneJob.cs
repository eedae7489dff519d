/*
 * Moves tagged Ixvaro documents into a RelativityOne workspace. ExecuteAsync reads batches of
 * exported Ixvaro documents, maps their fields through a transformer and writes them to a
 * RelativityOne writer on one workflow thread. While the job runs, Handle takes raw progress
 * messages for the same job definition and turns the reported upload count into a file count,
 * using the export's native, text and image counts. It then publishes a status and a percentage
 * that averages export and upload progress. Handle reads progressTracker, which ExecuteAsync
 * creates, and keeps fileCounts and maxDocsUploaded between messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;
using DiscoveryPortal.Jobs.Communicator;
using DiscoveryPortal.Jobs.Ixvaro.DataSource;
using DiscoveryPortal.Jobs.IxvaroToRelativityOne;
using DiscoveryPortal.Jobs.Relativity.Destination;
using DiscoveryPortal.Ixvaro;
using VELMELIA.Communicator;
using VELMELIA.Logging;
namespace DiscoveryPortal.Jobs.IxvaroToRelativity;

/// <summary>
/// Exports tagged Ixvaro documents into a RelativityOne workspace and republishes progress messages
/// for its own job definition as combined export and upload progress.
/// </summary>
internal sealed class IxvaroToRelativityOneJob : IJob, IFilteredMessageListener<JobProgress, JobDefinitionId>
{
	private readonly IxvaroToRelativityOneConfiguration configuration;

	private readonly JobDefinition jobDefinition;

	private readonly IIxvaroDataReaderFactory ixvaroDataSourceFactory;

	private readonly IIxvaroExporter ixvaroExporter;

	private readonly IIxvaroReadyToRun ixvaroReadyToRun;

	private readonly IMessageBus messageBus;

	private readonly IRelativityOneWriterFactory relativityWriterFactory;

	/// <summary>
	/// Stays null until Handle first fetches counts after files have been exported, and is fetched
	/// again while all three counts are zero.
	/// </summary>
	private FileCounts fileCounts;

	/// <summary>
	/// Highest non-image upload count seen in this run, so the reported count never goes backwards;
	/// ExecuteAsync resets it.
	/// </summary>
	private int maxDocsUploaded;

	private ProgressTracker progressTracker;

	public IxvaroToRelativityOneJob(JobDefinition jobDefinition, IxvaroToRelativityOneConfiguration configuration, Ixvaro.IxvaroExportJobConfiguration exportConfiguration, IMessageBus messageBus, IIxvaroDataReaderFactory ixvaroDataSourceFactory, IIxvaroExporter ixvaroExporter, IIxvaroReadyToRun ixvaroReadyToRun, IRelativityOneWriterFactory relativityWriterFactory)
	{
		JobDefinitionId = jobDefinition.Id;
		this.jobDefinition = jobDefinition;
		this.configuration = configuration;
		this.messageBus = messageBus;
		this.ixvaroDataSourceFactory = ixvaroDataSourceFactory;
		this.ixvaroExporter = ixvaroExporter;
		this.ixvaroReadyToRun = ixvaroReadyToRun;
		this.relativityWriterFactory = relativityWriterFactory;
		// The job subscribes when it is built, and FilterValue limits delivery to messages for
		// this job definition.
		messageBus.Subscribe<JobProgress>(this);
	}

	public JobDefinitionId FilterValue => JobDefinitionId;

	public JobDefinitionId JobDefinitionId { get; }

	object IFilteredMessageListener.FilterValue => FilterValue;

	public void Handle(JobProgress message)
	{
		// Only messages without a percentage are handled, while the progress this method publishes
		// always sets one, 0 when counts are unknown.
		if (!message.Progress.PercentComplete.HasValue)
		{
			if (progressTracker.FilesExported > 0 && (fileCounts?.NativeFileCount ?? 0) == 0 && (fileCounts?.TextFileCount ?? 0) == 0 && (fileCounts?.ImageFileCount ?? 0) == 0)
			{
				fileCounts = ixvaroExporter.GetFileCounts(configuration.IxvaroCaseId, configuration.IxvaroExportId);
			}
			int documentsUploaded = GetDocumentsUploaded(message.Progress.DocumentsUploaded ?? 0, message.Progress.UploadingImages);
			// The total is the sum of all three file counts, or 0 while the counts are unknown.
			string status = GetStatus(progressTracker.FilesExported, documentsUploaded, fileCounts?.NativeFileCount + fileCounts?.TextFileCount + fileCounts?.ImageFileCount ?? 0);
			JobUploadProgress progress = new()
			{
				UploadingImages = message.Progress.UploadingImages,
				PercentComplete = ((fileCounts != null) ? new double?(GetPercentComplete(documentsUploaded)) : ((double?)0.0)),
				Status = status
			};
			MessageBusExceptions.JobProgress(messageBus, JobDefinitionId, progress);
			Log.Trace($"DocumentsUploaded: {documentsUploaded}; UploadingImages: {message.Progress.UploadingImages}");
		}
	}

	public bool CanStart()
	{
		return ReadyToRun();
	}

	public async Task ExecuteAsync(CancellationToken cancellationToken)
	{
		progressTracker = new ProgressTracker(JobDefinitionId, messageBus);
		progressTracker.Register(ixvaroExporter);
		maxDocsUploaded = 0;
		var fieldMap = CreateFieldMap();
		// The source of the first mapping whose target is an identifier becomes the identity
		// field, and First throws when no mapping targets one.
		var familyField = configuration.MappedFields
			                  .Where(f => f.Target.IsIdentifier)
			                  .Select(f => f.Source)
			                  .First();
		// A rerun of a failed job retries only the errored documents, unless the failure was a
		// non-unique identity value. Natives are exported as links only when the native file mode
		// sets file links.
		var dataSource = ixvaroDataSourceFactory.Create(JobDefinitionId, new IxvaroDataSourceConfiguration
		{
			DocumentBatchSize = configuration.IxvaroDocumentBatchSize,
			CaseId = configuration.IxvaroCaseId,
			ExportId = configuration.IxvaroExportId,
			FieldsToRead = (from f in configuration.MappedFields
			                select f.Source.Id).ToList(),
			IdentityField = familyField,
			IncludeFullText = configuration.IxvaroExportDefinition.IncludeFullText,
			ExportNativesAsLinks = configuration.RelativityConfiguration.NativeFileMode ==
			                       Domain.Relativity.RelativityEnums.RelativityNativeFileCopyModeEnum.SetFileLinks,
			ProductionMode = jobDefinition.Status.Equals(JobStatusEnum.Fatal) &&
			                 !jobDefinition.FatalExceptionMessage.Contains(
				                 "DiscoveryPortal.Ixvaro.NonUniqueIdentityValueException")
				                 ? Ixvaro.IxvaroProductionMode.RetryErrors
				                 : Ixvaro.IxvaroProductionMode.AllDocuments,
			VirtualPathRoot = configuration.RelativityFolder,
			IxvaroExportDefinition = configuration.IxvaroExportDefinition,
			KeepOriginalFolderStructure = configuration.IxvaroExportDefinition.KeepOriginalFolderStructure
		}, ixvaroExporter, cancellationToken);
		var ixvaroTarget = CreateRelativityTarget(cancellationToken);
		ixvaroTarget.OnFatalFailure += HandleFatalFailure;
		try
		{
			var transformer = CreateTransformer(fieldMap, cancellationToken);
			var workflowOptions = new WorkflowOptions
			{
				Threads = 1
			};
			// The batch size given here matches the reader's and the writer's batch size.
			await Workflow
			      .WithBatchDataSource(dataSource, configuration.IxvaroDocumentBatchSize, cancellationToken)
			      .ProcessWith(transformer, workflowOptions)
			      .WriteTo(ixvaroTarget, workflowOptions)
			      .Execute();
			// Cleanup runs only after a successful run, so a run that throws leaves the Ixvaro
			// export in place.
			global::VELMELIA.Logging.Log.Info("IxvaroToRelativityOneJob has completed");
			progressTracker.Unregister(ixvaroExporter);
			ixvaroExporter.RemoveExport(configuration.IxvaroCaseId, configuration.IxvaroExportId);
		}
		catch (NonUniqueIdentityValueException NonUniqueIexception)
		{
			// A non-unique identity value is reported as a job failure rather than thrown, while
			// other exceptions propagate.
			MessageBusExceptions.JobFailed(messageBus, JobDefinitionId, NonUniqueIexception);
		}
		finally
		{
			// The handler is detached on every exit path, so the writer holds no reference to this
			// job afterwards.
			ixvaroTarget.OnFatalFailure -= HandleFatalFailure;
		}
	}

	public void HandleFatalFailure(RelativityFatalFailure message)
	{
		MessageBusExceptions.JobFailed(messageBus, JobDefinitionId, message.Exception);
	}

	private static IxvaroToRelativityTransformer CreateTransformer(FieldMap fieldMap, CancellationToken cancellationToken)
	{
		// Only the entry list is used, and the family field is dropped.
		var (map, _) = fieldMap;
		return new IxvaroToRelativityTransformer(map, cancellationToken);
	}

	/// <summary>
	/// Example: 0 exported gives Initializing; 5 exported and 0 uploaded gives Exporting; 20 of 20
	/// exported gives Uploading; 10 of 20 exported with uploads gives Exporting &amp; Uploading.
	/// </summary>
	private static string GetStatus(int exportCount, int uploadCount, int totalDocuments)
	{
		if (exportCount == 0)
		{
			return "Initializing";
		}
		if (uploadCount == 0)
		{
			return "Exporting";
		}
		if (exportCount == totalDocuments)
		{
			return "Uploading";
		}
		return "Exporting & Uploading";
	}

	private FieldMap CreateFieldMap()
	{
		// The target mapped from the Ixvaro parent id becomes the family field. It stays null when
		// none is mapped, and the last match wins.
		Domain.Relativity.RelativityField? familyField = null;
		List<FieldMapEntry> entries = new List<FieldMapEntry>();
		foreach (IxvaroToRelativityFieldMapping mappedField in configuration.MappedFields)
		{
			Domain.Relativity.RelativityField target = mappedField.Target;
			// The target mapped from the Ixvaro parent id becomes the family field. It stays null
			// when none is mapped, and the last match wins.
			if (mappedField.Source.Id == DiscoveryPortal.Ixvaro.Fields.IxvaroFieldIds.ParentId)
			{
				familyField = target;
			}
			FieldMapEntry entry = new FieldMapEntry(mappedField.Source.Id.ToFieldId(), target.Id.ToFieldId());
			entries.Add(entry);
		}
		return new FieldMap(entries, familyField);
	}

	private IRelativityOneWriter CreateRelativityTarget(CancellationToken cancellationToken)
	{
		RelativityOneDestinationConfiguration relativityOneDestinationConfiguration = new RelativityOneDestinationConfiguration
		{
			BatchSize = configuration.IxvaroDocumentBatchSize,
			NativeFileMode = configuration.RelativityConfiguration.NativeFileMode,
			OverwriteMode = configuration.RelativityConfiguration.OverwriteMode,
			RelativityWorkspaceId = (int)configuration.RelativityWorkspaceId,
			Source = SourceApplication.Ixvaro2RelativityOne,
			IxvaroExportFolder = System.IO.Path.Combine(configuration.IxvaroExportDefinition.ExportPath, configuration.IxvaroExportDefinition.SelectedTagName),
			RelativityFolder = configuration.RelativityFolder
		};
		return relativityWriterFactory.Create(jobDefinition, relativityOneDestinationConfiguration, cancellationToken);
	}

	/// <summary>
	/// Turns a reported document count into a count of uploaded files. In the image phase, all
	/// natives and texts count as done and the reported number counts images. Otherwise, a document
	/// up to the smaller of the native and text counts stands for two files, and each one beyond it
	/// for one.
	/// </summary>
	private int GetDocumentsUploaded(int documentsUploaded, bool uploadingImages)
	{
		if (fileCounts == null)
		{
			return documentsUploaded;
		}
		if (uploadingImages)
		{
			return fileCounts.NativeFileCount + fileCounts.TextFileCount + documentsUploaded;
		}
		// With only images to upload, nothing counts before the image phase starts.
		if (fileCounts.NativeFileCount == 0 && fileCounts.TextFileCount == 0 && fileCounts.ImageFileCount > 0)
		{
			return 0;
		}
		documentsUploaded = Math.Max(maxDocsUploaded, documentsUploaded);
		maxDocsUploaded = documentsUploaded;
		if (documentsUploaded == 0)
		{
			return 0;
		}
		int smallerCount = Math.Min(fileCounts.NativeFileCount, fileCounts.TextFileCount);
		int largerCount = Math.Max(fileCounts.NativeFileCount, fileCounts.TextFileCount);
		if (smallerCount == 0)
		{
			return documentsUploaded;
		}
		// Example with 10 natives and 6 texts: 4 reported gives 8; 8 reported gives 12 + 2 = 14;
		// 12 reported gives the cap of 16.
		if (documentsUploaded <= smallerCount)
		{
			return documentsUploaded * 2;
		}
		if (documentsUploaded <= largerCount)
		{
			return smallerCount * 2 + (documentsUploaded - smallerCount);
		}
		return fileCounts.NativeFileCount + fileCounts.TextFileCount;
	}

	/// <summary>
	/// Averages the exported share and the uploaded share of all files. Example: 20 files, 20
	/// exported, 10 uploaded gives (1.0 + 0.5) / 2 = 0.75.
	/// </summary>
	private double GetPercentComplete(int documentsUploaded)
	{
		return (((double)progressTracker.FilesExported / (fileCounts.NativeFileCount + fileCounts.TextFileCount + fileCounts.ImageFileCount)
		         + (double)documentsUploaded / (fileCounts.NativeFileCount + fileCounts.TextFileCount + fileCounts.ImageFileCount))
		        / 2.0);
	}

	/// <summary>
	/// A cancelled or paused job definition cannot start, and any other status can.
	/// </summary>
	private bool ReadyToRun()
	{
		if (jobDefinition.IsCancelled())
		{
			return false;
		}
		if (jobDefinition.IsPaused())
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Pairs the source-to-target field entries with the Relativity family field, which may be
	/// null.
	/// </summary>
	private sealed record FieldMap(IReadOnlyCollection<FieldMapEntry> Map, Domain.Relativity.RelativityField FamilyField);
}
