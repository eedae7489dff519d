/*
 * Runs a review upload job. It turns the job's configuration into a set of file-group readers,
 * then streams their output through progress tracking, compression and manifest processing into a
 * container writer that uploads in parallel. Which readers are added depends on the
 * configuration's concrete type. Directory and file groups come from NativeGroups when it is set.
 * Native uploads add a PST wrangler reader, self-service load-file uploads add groups resolved
 * from DAT and image load files plus a field-mapping reader, and every other type adds a load-file
 * manifest reader. Upload settings are built from that same configuration and the job's
 * credentials.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DiscoveryPortal.DalveVan;
using DiscoveryPortal.DalveVan.Upload;
using DiscoveryPortal.DalveVan.Upload.Compression;
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain;
using DiscoveryPortal.Domain.DataWrangling;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;
using DiscoveryPortal.Domain.Native;
using DiscoveryPortal.Domain.Review;
using DiscoveryPortal.Jobs.Review.Configuration;
using DiscoveryPortal.LoadFile;
using VELMELIA.Communicator;
using System;
using System.Collections.Generic;
using System.IO;

namespace DiscoveryPortal.Jobs.Review
{
	/// <summary>
	/// T is the kind of native group the configuration carries; the type switches below pick
	/// behaviour by the configuration's concrete subclass rather than by T.
	/// </summary>
	internal class ReviewUploadJob<T> : IJob
		where T : NativeGroup
	{
		/// <summary>
		/// Drives every choice the job makes: which readers are built, how many uploads run at
		/// once, the compression threshold and the upload settings.
		/// </summary>
		private readonly ReviewUploadConfiguration<T> configuration;
		private readonly ICredentialRepository credentialManager;

		private readonly IMessageBus messageBus;
		private readonly IPstWranglerRepository pstWranglerRepository;
		private readonly IReviewProcessorFactory reviewProcessorFactory;
		/// <summary>
		/// Used only on the self-service load-file path, to read native, text and image paths out
		/// of the DAT and image load files.
		/// </summary>
		private readonly LoadFileManager loadFileManager;

		public ReviewUploadJob(JobDefinitionId jobDefinitionId,
		                       ReviewUploadConfiguration<T> configuration,
		                       IMessageBus messageBus,
		                       ICredentialRepository credentialManager,
		                       IReviewProcessorFactory reviewProcessorFactory,
		                       IPstWranglerRepository pstWranglerRepository,
		                       LoadFileManager loadFileManager)
		{
			JobDefinitionId = jobDefinitionId;
			this.messageBus = messageBus;
			this.configuration = configuration;
			this.credentialManager = credentialManager;
			this.reviewProcessorFactory = reviewProcessorFactory;
			this.pstWranglerRepository = pstWranglerRepository;
			this.loadFileManager = loadFileManager;
		}

		public JobDefinitionId JobDefinitionId { get; }

		/// <summary>
		/// No precondition is checked here, so the job may always be started.
		/// </summary>
		public bool CanStart() => true;

		public async Task ExecuteAsync(CancellationToken cancellationToken)
		{
			var progressTracker = new ProgressTracker(JobDefinitionId, messageBus);
			List<IFileGroupReader> readers = new List<IFileGroupReader>();

			// When NativeGroups is null, neither this reader nor the file-group reader is added.
			// When it is set but holds no directories, a reader over an empty list is still added.
			var directories = configuration.NativeGroups?.Where(f=> f is DirectoryGroup).Cast<DirectoryGroup>().ToList();

			if (directories != null) readers.Add(new DirectoryGroupReader(directories));

			var fileGroups = configuration.NativeGroups?.Where(f => f is FileGroup).Cast<FileGroup>().ToList();

			if (fileGroups != null) readers.Add(new FileGroupReader(fileGroups));

			// Pattern order matters: a configuration is handled by the first case whose type it
			// matches, and anything unmatched falls to the manifest reader in the default branch.
			switch (configuration)
			{
				case NativeToReviewUploadConfiguration nativeConfiguration:
					// The PST reader is added only when at least one PST is configured.
					if (nativeConfiguration.Psts.Any())
					{
						var pstWranglerReader = new WranglerFileGroupReader(pstWranglerRepository, nativeConfiguration.Psts);
						readers.Add(pstWranglerReader);
					}
					break;
				case SelfServiceLoadFileToReviewUploadConfiguration selfservice:
					// Resolves native, text and image file groups from the load files before the
					// pipeline starts, so a missing image set can be detected up front.
					var processedFileGroups = GetProcessedFileGroups(selfservice.FieldMappingConfiguration);
					if (processedFileGroups.Any())
					{
						readers.Add(new FileGroupReader(processedFileGroups));
					}
					// If an image load file was given but no group carries the image group name,
					// the upload cannot include images. For example, an image load file whose
					// paths yield no files produces no image group and ends here.
					if (selfservice.FieldMappingConfiguration.HasImageLoadFile &&
					    processedFileGroups.All(g => g.Name != selfservice.FieldMappingConfiguration.ImageDirectoriesGroupName))
					{
						// The failure is reported over the message bus and the method returns
						// normally, before any processor is created or registered with the
						// tracker.
						MessageBusExceptions.JobFailed(messageBus, JobDefinitionId, new Exception("Unable to process image load file data. No image files could be loaded from the paths referenced in the image load file."));
						return;
					}

					var fieldMappingReader = new DatToReviewFieldMappingReader(JobDefinitionId, selfservice, new JsonConvert());

					readers.Add(fieldMappingReader);
					break;
				// Covers every configuration type not matched above, including cloud, Concordance
				// and plain load-file uploads.
				default:
					var loadFileReader = new LoadFileImportManifestReader(JobDefinitionId, configuration, new JsonConvert());

					readers.Add(loadFileReader);
					break;
			}

			// Registered for progress reporting only for the length of this run; the finally block
			// removes it again.
			progressTracker.Register(pstWranglerRepository);

			// Not registered with the tracker; its Complete method is instead handed to Execute as
			// the pipeline's completion step.
			var manifestProcessor = CreateManifestProcessor(cancellationToken);
			var compressor = CreateCompressor(cancellationToken);
			progressTracker.Register(compressor);
			var containerWriter = CreateContainerWriter(cancellationToken);
			progressTracker.Register(containerWriter);

			try
			{
				// Items flow from all readers through the tracker, then compression, then manifest
				// processing, and finally to the writer. Only the writer is capped, at
				// SimultaneousUploads concurrent uploads; the middle stages are unlimited.
				await readers
				      .WithMultipleDataSources(cancellationToken)
				      .ProcessWith(progressTracker)
				      .ProcessWith(compressor, WorkflowOptions.Unlimited)
				      .ProcessWith(manifestProcessor, WorkflowOptions.Unlimited)
				      .WriteTo(containerWriter, WorkflowOptions.WithThreadLimit(configuration.SimultaneousUploads))
				      .Execute(manifestProcessor.Complete)
				      .ConfigureAwait(false);
			}
			finally
			{
				// Runs even when the pipeline throws or is cancelled, so shared components such as
				// the PST wrangler repository are not left registered with a finished job's
				// tracker.
				progressTracker.UnRegister(pstWranglerRepository);
				progressTracker.UnRegister(compressor);
				progressTracker.UnRegister(containerWriter);
			}
		}

		/// <summary>
		/// Returns at most three groups, native, text and image, and leaves out any group whose
		/// file list is empty. The DAT file is read twice, once for the native field and once for
		/// the text field.
		/// </summary>
		private IReadOnlyCollection<FileGroup> GetProcessedFileGroups(DatToReviewFieldMappingConfiguration config)
		{
			IReadOnlyCollection<NativeFile> datNatives;
			IReadOnlyCollection<NativeFile> datText;
			// With no DAT path, both native and text lists are empty, so only images can produce a
			// group.
			if (!string.IsNullOrEmpty(config.DatFilePath))
			{
				datNatives = GetNativeOrTextPaths(config.DatFilePath, config.NativeFileDatField,  config.Delimiters.Comma, config.Delimiters.Quote, config.DatFileEncoding);
				datText = GetNativeOrTextPaths(config.DatFilePath, config.TextFileDatField,  config.Delimiters.Comma, config.Delimiters.Quote, config.DatFileEncoding);
			}
			else
			{
				datNatives = new List<NativeFile>();
				datText = new List<NativeFile>();
			}
			
			// An empty image load file path yields no image files rather than an error.
			var imageFiles = string.IsNullOrEmpty(config.ImageLoadFilePath) ? new List<NativeFile>(): GetFilePathsForImageFiles(config.ImageLoadFilePath);

			var groups = new List<FileGroup>();
			// Native and text groups are rooted at the DAT file's directory, and the image group
			// at the image load file's directory.
			if (datNatives.Any()) groups.Add(new FileGroup(new FileGroupName(config.NativeDirectoriesGroupName), Path.GetDirectoryName(config.DatFilePath), datNatives));
			if (datText.Any()) groups.Add(new FileGroup(new FileGroupName(config.TextDirectoriesGroupName), Path.GetDirectoryName(config.DatFilePath), datText));
			if (imageFiles.Any()) groups.Add(new FileGroup(new FileGroupName(config.ImageDirectoriesGroupName), Path.GetDirectoryName(config.ImageLoadFilePath), imageFiles));
			
			return groups;
		}

		/// <summary>
		/// Reads the named DAT field from each record using the given delimiter and quote
		/// characters and encoding, and wraps each returned path as a NativeFile.
		/// </summary>
		private IReadOnlyCollection<NativeFile> GetNativeOrTextPaths(string datFilePath, string datFieldName, int columnDelim, int quoteDelim, int requestedEncoding) => 
			loadFileManager
				.RetrieveNativeOrTextList(datFilePath, datFieldName, columnDelim, quoteDelim, requestedEncoding)
				.Select(file=>new NativeFile(file))
				.ToList();

		/// <summary>
		/// Wraps each path listed in the image load file as a NativeFile.
		/// </summary>
		private IReadOnlyCollection<NativeFile> GetFilePathsForImageFiles(string imageLoadFilePath) =>
			loadFileManager.RetrieveImageFilePaths(imageLoadFilePath).Select(file =>new NativeFile(file)).ToList();
	 
		/// <summary>
		/// Case order matters: the FileGroup project case is tested first. Within it, the
		/// auto-processing, vendor load-file and cloud connector upload types each force their own
		/// project type before the project itself is looked at. Example: a Native upload with
		/// Project null, or with Id equal to ProjectId.NewProject, gives New; any other project id
		/// gives Existing.
		/// </summary>
		private static UploadProjectType GetProjectType<TGroup>(ReviewUploadConfiguration<TGroup> config) where TGroup : NativeGroup
		{
			switch (config)
			{
				case ReviewProjectUploadConfiguration<FileGroup> priviDorProjectConfig:
					return config.UploadType == ReviewUploadType.LoadReadyAutoProcessing ? UploadProjectType.AutoLoadFile 
						: config.UploadType == ReviewUploadType.QuaroVikLoadFile ? UploadProjectType.AutoQuaroVikLoadFile
						: config.UploadType == ReviewUploadType.CloudConnector_M365 ? UploadProjectType.CloudConnectorM365
						: config.UploadType == ReviewUploadType.CloudConnector_Purview ? UploadProjectType.CloudConnectorPurview
						: priviDorProjectConfig.Project == null || priviDorProjectConfig.Project.Id == ProjectId.NewProject 
							? UploadProjectType.New 
							: UploadProjectType.Existing;
				// Directory-based configurations and CloudExplore uploads always use the New
				// project type, whatever the upload type.
				case ReviewProjectUploadConfiguration<DirectoryGroup> _:
					return UploadProjectType.New;
				case CloudExploreUploadConfiguration _:
					return UploadProjectType.New;
				default:
					// Any configuration type not listed here makes settings creation, and so
					// processor creation, throw.
					throw new NotImplementedException();
			}

		}

		/// <summary>
		/// Maps each review upload type one-to-one onto the upload data type of the same meaning;
		/// any unlisted value throws.
		/// </summary>
		private static UploadDataType GetUploadDataType(ReviewUploadType uploadType)
		{
			switch(uploadType)
			{
				case ReviewUploadType.Native:
					return UploadDataType.Native;
				case ReviewUploadType.LoadReady:
					return UploadDataType.LoadReady;
				case ReviewUploadType.LoadReadyAutoProcessing:
					return UploadDataType.LoadReadyAutoProcessing;
				case ReviewUploadType.QuaroVikLoadFile:
					return UploadDataType.QuaroVikLoadFile;
				case ReviewUploadType.CloudConnector_M365:
					return UploadDataType.CloudConnectorM365;
				case ReviewUploadType.CloudConnector_Purview:
					return UploadDataType.CloudConnectorPurview;
				default:
					throw new NotImplementedException();
			}
		}
		
		/// <summary>
		/// The partition threshold from the configuration decides how the compression processor
		/// splits its output.
		/// </summary>
		private ICompressionProcessor CreateCompressor(CancellationToken cancellationToken)
		{
			var compressionSettings = new CompressionSettings(configuration.CompressionPartitionThreshold);
			return reviewProcessorFactory
				.CreateCompressionProcessor(JobDefinitionId, compressionSettings, cancellationToken);
		}

		/// <summary>
		/// Builds its own UploadSettings, so job credentials are looked up again, separately from
		/// the manifest processor's call.
		/// </summary>
		private IContainerWriter CreateContainerWriter(CancellationToken cancellationToken)
		{
			var settings = GetUploadSettings(configuration);
			return reviewProcessorFactory.CreateContainerWriter(settings, JobDefinitionId, credentialManager, cancellationToken);
		}
		
		private IManifestProcessor CreateManifestProcessor(CancellationToken cancellationToken)
		{
			var settings = GetUploadSettings(configuration);
			return reviewProcessorFactory.CreateManifestProcessor(settings, JobDefinitionId, credentialManager, cancellationToken);
		}
		
		private UploadSettings GetUploadSettings(ReviewUploadConfiguration<T> config)
		{
			// Fetched once per call and shared by whichever settings case matches below.
			var credentials = credentialManager.GetJobCredentials<ReviewCredentials>(JobDefinitionId);


			switch (config)
			{
				// CloudExplore uploads always target a new project named after the case, and use
				// that case name as the upload name too. In every case, a null time zone falls
				// back to the machine's local zone, while an unknown zone id makes
				// FindSystemTimeZoneById throw.
				case CloudExploreUploadConfiguration cloudExploreUploadConfiguration:
					return new UploadSettings
					{
						Project = new Project()
						{
							Id = ProjectId.NewProject,
							Name = cloudExploreUploadConfiguration.CaseName,
						},
						ProjectType = GetProjectType<FileGroup>(cloudExploreUploadConfiguration),
						TimeZone = cloudExploreUploadConfiguration.TimeZone == null
							? TimeZoneInfo.Local
							: TimeZoneInfo.FindSystemTimeZoneById(cloudExploreUploadConfiguration.TimeZone.Id),
						UploadName = cloudExploreUploadConfiguration.CaseName,
						Notes = cloudExploreUploadConfiguration.Notes,
						UploadTarget = UploadTarget.CloudExplore,
						UploadSource = UploadSource.NativeFiles,
						CloudExploreCaseName = cloudExploreUploadConfiguration.CaseName,
						UploadDataType = GetUploadDataType(config.UploadType),
						Credentials = credentials
					};
				// Native, M365 cloud and Purview uploads are the only cases that pass the
				// custodian name and password file; they differ from each other only in
				// UploadSource.
				case NativeToReviewUploadConfiguration nativeConfiguration:
					return new UploadSettings
					{
						Project = nativeConfiguration.Project,
						ProjectType = GetProjectType<FileGroup>(nativeConfiguration),
						TimeZone = nativeConfiguration.TimeZone == null
							? TimeZoneInfo.Local
							: TimeZoneInfo.FindSystemTimeZoneById(nativeConfiguration.TimeZone.Id),
						UploadName = nativeConfiguration.UploadName,
						Notes = nativeConfiguration.Notes,
						UploadTarget = UploadTarget.Review,
						UploadSource = UploadSource.NativeFiles,
						UploadDataType = GetUploadDataType(config.UploadType),
						Credentials = credentials,
						CustodianName = nativeConfiguration.CustodianName,
						PasswordFile = nativeConfiguration.PasswordFile,
					};
				case CloudToReviewUploadConfiguration cloudConfiguration:
					return new UploadSettings
					{
						Project = cloudConfiguration.Project,
						ProjectType = GetProjectType<FileGroup>(cloudConfiguration),
						TimeZone = cloudConfiguration.TimeZone == null
							? TimeZoneInfo.Local
							: TimeZoneInfo.FindSystemTimeZoneById(cloudConfiguration.TimeZone.Id),
						UploadName = cloudConfiguration.UploadName,
						Notes = cloudConfiguration.Notes,
						UploadTarget = UploadTarget.Review,
						UploadSource = UploadSource.CloudConnectorM365,
						UploadDataType = GetUploadDataType(config.UploadType),
						Credentials = credentials,
						CustodianName = cloudConfiguration.CustodianName,
						PasswordFile = cloudConfiguration.PasswordFile,
					};
				case PurviewToReviewUploadConfiguration purviewConfiguration:
					return new UploadSettings
					{
						Project = purviewConfiguration.Project,
						ProjectType = GetProjectType<FileGroup>(purviewConfiguration),
						TimeZone = purviewConfiguration.TimeZone == null
							? TimeZoneInfo.Local
							: TimeZoneInfo.FindSystemTimeZoneById(purviewConfiguration.TimeZone.Id),
						UploadName = purviewConfiguration.UploadName,
						Notes = purviewConfiguration.Notes,
						UploadTarget = UploadTarget.Review,
						UploadSource = UploadSource.CloudConnectorPurview,
						UploadDataType = GetUploadDataType(config.UploadType),
						Credentials = credentials,
						CustodianName = purviewConfiguration.CustodianName,
						PasswordFile = purviewConfiguration.PasswordFile,
					};
				// The Concordance, load-file and self-service cases below build their project type
				// with the DirectoryGroup or FileGroup form matching their configuration and carry
				// no custodian or password file.
				case SimpleConcordanceToReviewConfiguration directoryConfiguration:
					return new UploadSettings
					{
						Project = directoryConfiguration.Project,
						ProjectType = GetProjectType<DirectoryGroup>(directoryConfiguration),
						TimeZone = directoryConfiguration.TimeZone == null
							? TimeZoneInfo.Local
							: TimeZoneInfo.FindSystemTimeZoneById(directoryConfiguration.TimeZone.Id),
						UploadName = directoryConfiguration.UploadName,
						Notes = directoryConfiguration.Notes,
						UploadTarget = UploadTarget.Review,
						UploadSource = UploadSource.Concordance,
						UploadDataType = GetUploadDataType(config.UploadType),
						Credentials = credentials
					};

				case SimpleIxvaroToReviewConfiguration directoryConfiguration:
					return new UploadSettings
					{
						Project = directoryConfiguration.Project,
						ProjectType = GetProjectType<DirectoryGroup>(directoryConfiguration),
						TimeZone = directoryConfiguration.TimeZone == null
							? TimeZoneInfo.Local
							: TimeZoneInfo.FindSystemTimeZoneById(directoryConfiguration.TimeZone.Id),
						UploadName = directoryConfiguration.UploadName,
						Notes = directoryConfiguration.Notes,
						UploadTarget = UploadTarget.Review,
						UploadSource = UploadSource.LoadFiles,
						UploadDataType = GetUploadDataType(config.UploadType),
						Credentials = credentials
					};
				case LoadFileToReviewUploadConfiguration loadFileConfig:
					return new UploadSettings
					{
						Project = loadFileConfig.Project,
						ProjectType = GetProjectType<DirectoryGroup>(loadFileConfig),
						TimeZone = loadFileConfig.TimeZone == null
							? TimeZoneInfo.Local
							: TimeZoneInfo.FindSystemTimeZoneById(loadFileConfig.TimeZone.Id),
						UploadName = loadFileConfig.UploadName,
						Notes = loadFileConfig.Notes,
						UploadTarget = UploadTarget.Review,
						UploadSource = UploadSource.LoadFiles,
						UploadDataType = GetUploadDataType(config.UploadType),
						Credentials = credentials
					};

				case SelfServiceLoadFileToReviewUploadConfiguration selfServiceLoadFileConfig:
					return new UploadSettings
					{
						Project = selfServiceLoadFileConfig.Project,
						ProjectType = GetProjectType<FileGroup>(selfServiceLoadFileConfig),
						TimeZone = selfServiceLoadFileConfig.TimeZone == null
							? TimeZoneInfo.Local
							: TimeZoneInfo.FindSystemTimeZoneById(selfServiceLoadFileConfig.TimeZone.Id),
						UploadName = selfServiceLoadFileConfig.UploadName,
						Notes = selfServiceLoadFileConfig.Notes,
						UploadTarget = UploadTarget.Review,
						UploadSource = UploadSource.LoadFiles,
						UploadDataType = GetUploadDataType(config.UploadType),
						Credentials = credentials
					};
				// A configuration type without a case here stops the job while its processors are
				// being created, before any data is read.
				default:
					throw new NotImplementedException();

			}

		}
	}
}
