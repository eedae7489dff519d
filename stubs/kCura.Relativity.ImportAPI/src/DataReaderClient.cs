// Stand-in for the bulk import jobs (kCura.Relativity.DataReaderClient): Execute reads every
// record its data source gives, sends them with the job settings to the platform's web API, and
// reports each record through OnMessage and OnProcessProgress, then OnComplete with the job report
// (rows in error included). A call the platform refuses raises OnFatalException instead.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using kCura.EDDS.WebAPI.BulkImportManagerBase;
using kCura.Relativity.ImportAPI.Wire;
using Relativity.Services.ServiceProxy;

namespace kCura.Relativity.DataReaderClient
{
	public delegate void OnCompleteEventHandler(JobReport jobReport);
	public delegate void OnFatalExceptionEventHandler(JobReport jobReport);
	public delegate void OnMessageEventHandler(Status status);
	public delegate void OnProcessProgressEventHandler(FullStatus fullStatus);

	public class Status
	{
		public Status(string message)
		{
			Message = message;
		}

		public string Message { get; }
	}

	public class FullStatus
	{
		public DateTime EndTime { get; internal set; }
		public double FilesThroughput { get; internal set; }
		public double MetadataThroughput { get; internal set; }
		public Guid ProcessID { get; internal set; }
		public DateTime StartTime { get; internal set; }
		public IDictionary StatusSuffixEntries { get; internal set; }
		public long TotalRecords { get; internal set; }
		public string TotalRecordsDisplay { get; internal set; }
		public long TotalRecordsProcessed { get; internal set; }
		public string TotalRecordsProcessedDisplay { get; internal set; }
		public long TotalRecordsProcessedWithErrors { get; internal set; }
		public long TotalRecordsProcessedWithWarnings { get; internal set; }
	}

	public class JobReport
	{
		public class RowError
		{
			public RowError(long rowNumber, string message, string identifier)
			{
				RowNumber = rowNumber;
				Message = message;
				Identifier = identifier;
			}

			public long RowNumber { get; }
			public string Message { get; }
			public string Identifier { get; }
		}

		public class FieldMapEntry
		{
			public FieldMapEntry(string sourceField, string workspaceField)
			{
				SourceField = sourceField;
				WorkspaceField = workspaceField;
			}

			public string SourceField { get; }
			public string WorkspaceField { get; }
		}

		public DateTime StartTime { get; internal set; }
		public DateTime EndTime { get; internal set; }
		public int ErrorRowCount => ErrorRows.Count;
		public IList<RowError> ErrorRows { get; } = new List<RowError>();
		public Exception FatalException { get; internal set; }
		public IList<FieldMapEntry> FieldMap { get; } = new List<FieldMapEntry>();
		public long FileBytes { get; internal set; }
		public long MetadataBytes { get; internal set; }
		public int TotalRows { get; internal set; }
	}

	/// <summary>The settings both job kinds share.</summary>
	public class Settings
	{
		public string ApplicationName { get; set; }
		public int ArtifactTypeId { get; set; } = 10;
		public ImportAuditLevel AuditLevel { get; set; }
		public bool Billable { get; set; }
		public string BulkLoadFileFieldDelimiter { get; set; }
		public int CaseArtifactId { get; set; }
		public string DataGridIDColumnName { get; set; }
		public int DestinationFolderArtifactID { get; set; }
		public bool? DisableControlNumberCompatibilityMode { get; set; }
		public bool? DisableExtractedTextEncodingCheck { get; set; }
		public bool? DisableExtractedTextFileLocationValidation { get; set; }
		public bool? DisableNativeLocationValidation { get; set; }
		public bool? DisableNativeValidation { get; set; }
		public bool DisableUserSecurityCheck { get; set; }
		public Encoding ExtractedTextEncoding { get; set; }
		public bool ExtractedTextFieldContainsFilePath { get; set; }
		public string FileNameColumn { get; set; }
		public string FileSizeColumn { get; set; }
		public bool FileSizeMapped { get; set; }
		public string FolderPathSourceFieldName { get; set; }
		public int IdentityFieldId { get; set; }
		public bool LoadImportedFullTextFromServer { get; set; }
		public string LongTextColumnThatContainsPathToFullText { get; set; }
		public int? MaximumErrorCount { get; set; }
		public bool MoveDocumentsInAppendOverlayMode { get; set; }
		public char MultiValueDelimiter { get; set; } = ';';
		public NativeFileCopyModeEnum NativeFileCopyMode { get; set; }
		public string NativeFilePathSourceFieldName { get; set; }
		public char NestedValueDelimiter { get; set; } = '\\';
		public IList<int> ObjectFieldIdListContainsArtifactId { get; set; }
		public string OIFileIdColumnName { get; set; }
		public bool OIFileIdMapped { get; set; }
		public string OIFileTypeColumnName { get; set; }
		public OverlayBehavior? OverlayBehavior { get; set; }
		public OverwriteModeEnum OverwriteMode { get; set; }
		public string ParentObjectIdSourceFieldName { get; set; }
		public string RelativityPassword { get; set; }
		public string RelativityUsername { get; set; }
		public string SelectedIdentifierFieldName { get; set; }
		public bool SendEmailOnLoadCompletion { get; set; }
		public long StartRecordNumber { get; set; }
		public string SupportedByViewerColumn { get; set; }
		public string WebServiceURL { get; set; }
	}

	public class ImageSettings : Settings
	{
		public bool AutoNumberImages { get; set; }
		public string BatesNumberField { get; set; }
		public int BeginBatesFieldArtifactID { get; set; }
		public bool? DisableImageLocationValidation { get; set; }
		public bool? DisableImageTypeValidation { get; set; }
		public string DocumentIdentifierField { get; set; }
		public string FileLocationField { get; set; }
		public bool ForProduction { get; set; }
		public string ImageFilePathSourceFieldName { get; set; }
		public int ProductionArtifactID { get; set; }
	}

	public class SourceIDataReader
	{
		public IDataReader SourceData { get; set; }
	}

	public class ImageSourceIDataReader
	{
		public DataTable SourceData { get; set; }
	}

	/// <summary>Shared run of a bulk load: send, then report.</summary>
	public abstract class BulkJobBase
	{
		private readonly ServiceFactory _factory;

		internal BulkJobBase(ServiceFactory factory)
		{
			_factory = factory;
		}

		public event OnCompleteEventHandler OnComplete;
		public event OnFatalExceptionEventHandler OnFatalException;
		public event OnMessageEventHandler OnMessage;
		public event OnProcessProgressEventHandler OnProcessProgress;

		protected void Run(Settings settings, List<Dictionary<string, string>> records, bool images)
		{
			var report = new JobReport { StartTime = DateTime.Now, TotalRows = records.Count };
			// Only these settings are sent, so others such as AuditLevel, OverlayBehavior and
			// MaximumErrorCount have no effect in this stub, unlike the Import API, which applies
			// them.
			var request = new BulkLoadRequest
			{
				CaseArtifactId = settings.CaseArtifactId,
				ArtifactTypeId = settings.ArtifactTypeId,
				DestinationFolderArtifactID = settings.DestinationFolderArtifactID,
				SelectedIdentifierFieldName = settings.SelectedIdentifierFieldName,
				OverwriteMode = (int)settings.OverwriteMode,
				NativeFileCopyMode = (int)settings.NativeFileCopyMode,
				NativeFilePathSourceFieldName = settings.NativeFilePathSourceFieldName,
				FolderPathSourceFieldName = settings.FolderPathSourceFieldName,
				FileNameColumn = settings.FileNameColumn,
				Records = records
			};
			if (settings is ImageSettings imageSettings)
			{
				request.DocumentIdentifierField = imageSettings.DocumentIdentifierField;
				request.BatesNumberField = imageSettings.BatesNumberField;
				request.FileLocationField = imageSettings.FileLocationField;
			}

			BulkLoadResult result;
			try
			{
				OnMessage?.Invoke(new Status($"Sending {records.Count} record(s) to the workspace {settings.CaseArtifactId}"));
				using (var api = _factory.CreateProxy<IImportWebApi>())
				{
					result = (images ? api.LoadImagesAsync(request) : api.LoadNativesAsync(request)).GetAwaiter().GetResult();
				}
			}
			catch (Exception e)
			{
				report.FatalException = e;
				report.EndTime = DateTime.Now;
				OnFatalException?.Invoke(report);
				return;
			}

			var processID = Guid.NewGuid();
			long processed = 0, errors = 0;
			foreach (var row in result.Rows)
			{
				processed++;
				if (row.Error != null)
				{
					errors++;
					report.ErrorRows.Add(new JobReport.RowError(row.RowNumber, row.Error, row.Identifier));
					OnMessage?.Invoke(new Status($"[Line {row.RowNumber}] {row.Error}"));
				}
				else
				{
					OnMessage?.Invoke(new Status($"[Line {row.RowNumber}] Processed {row.Identifier}"));
				}

				var elapsed = Math.Max((DateTime.Now - report.StartTime).TotalSeconds, 0.001);
				OnProcessProgress?.Invoke(new FullStatus
				{
					ProcessID = processID,
					StartTime = report.StartTime,
					EndTime = DateTime.Now,
					TotalRecords = records.Count,
					TotalRecordsDisplay = records.Count.ToString(),
					TotalRecordsProcessed = processed,
					TotalRecordsProcessedDisplay = processed.ToString(),
					TotalRecordsProcessedWithErrors = errors,
					FilesThroughput = result.FileBytes / elapsed,
					MetadataThroughput = result.MetadataBytes / elapsed,
					StatusSuffixEntries = new Hashtable()
				});
			}

			foreach (var entry in result.FieldMap)
			{
				report.FieldMap.Add(new JobReport.FieldMapEntry(entry.Key, entry.Value));
			}

			report.FileBytes = result.FileBytes;
			report.MetadataBytes = result.MetadataBytes;
			report.EndTime = DateTime.Now;
			OnComplete?.Invoke(report);
		}

		protected static List<Dictionary<string, string>> ReadRecords(IDataReader reader)
		{
			var records = new List<Dictionary<string, string>>();
			while (reader.Read())
			{
				var record = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				for (int i = 0; i < reader.FieldCount; i++)
				{
					record[reader.GetName(i)] = reader.IsDBNull(i) ? null : Convert.ToString(reader.GetValue(i));
				}

				records.Add(record);
			}

			return records;
		}
	}

	public class ImportBulkArtifactJob : BulkJobBase
	{
		internal ImportBulkArtifactJob(ServiceFactory factory) : base(factory)
		{
		}

		public Settings Settings { get; } = new Settings();

		public SourceIDataReader SourceData { get; } = new SourceIDataReader();

		public void Execute()
		{
			// StartRecordNumber is not applied, so every record the reader gives is read and sent;
			// the Import API starts at that record.
			Run(Settings, ReadRecords(SourceData.SourceData), images: false);
		}
	}

	public class ImageImportBulkArtifactJob : BulkJobBase
	{
		internal ImageImportBulkArtifactJob(ServiceFactory factory) : base(factory)
		{
		}

		public ImageSettings Settings { get; } = new ImageSettings();

		public ImageSourceIDataReader SourceData { get; } = new ImageSourceIDataReader();

		public void Execute()
		{
			using (var reader = SourceData.SourceData.CreateDataReader())
			{
				Run(Settings, ReadRecords(reader), images: true);
			}
		}
	}
}
