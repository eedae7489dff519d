using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Relativity.Import.V1;
using Relativity.Import.V1.Builders.DataSource;
using Relativity.Import.V1.Builders.Documents;
using Relativity.Import.V1.Models;
using Relativity.Import.V1.Models.Errors;
using Relativity.Import.V1.Models.Settings;
using Relativity.Import.V1.Models.Sources;
using VELMELIA.Logging;
using VELMELIA.RelativityApi.Common;
using VELMELIA.RelativityApi.Common.Enums;
using VELMELIA.RelativityOneApi.ProgressHandler;

namespace VELMELIA.RelativityOneApi.Import
{
    /// <summary>
    /// One cloud import: ConfigureJob builds the document settings and the data sources from the
    /// job settings; Execute creates the job on the import service, begins it, reports progress
    /// until it ends and returns the line errors.
    /// </summary>
    public class ImportJobRelativityOne
    {
        /// <summary>
        /// These are the phase names reported in progress. Each data source carries one of them.
        /// </summary>
        public const string LoadFilePhase = "Native/Metadata Importing";
        public const string ImageFilePhase = "Image Load";

        private readonly ImportApiRelOne _importApi;
        private ImportJobSettings _settings;
        private ImportDocumentSettings _documentSettings;
        /// <summary>
        /// Sources keep insertion order, with the load file before the Opticon file. CurrentPhase
        /// and error collection follow that order.
        /// </summary>
        private readonly List<(Guid Id, string Phase, DataSourceSettings Settings)> _sources = new List<(Guid, string, DataSourceSettings)>();

        public event EventHandler<JobCompleteReportRelOne> OnComplete;
        public event EventHandler<JobCompleteReportRelOne> OnFatalException;
        public event EventHandler<JobMessage> OnJobMessage;
        public event EventHandler<JobStatus> OnProcessProgress;

        /// <summary>Time between two progress reads.</summary>
        public TimeSpan PollInterval { get; set; } = TimeSpan.FromMilliseconds(500);

        internal ImportJobRelativityOne(ImportApiRelOne importApi)
        {
            _importApi = importApi;
        }

        public void ConfigureJob(ImportJobSettings settings)
        {
            // The settings must be non-null and name a DAT file. Nothing else is checked here.
            _settings = settings ?? throw new RelativityApiException("ImportJobSettings are required");
            if (string.IsNullOrWhiteSpace(settings.SourceDATFilePath))
            {
                throw new RelativityApiException("Required property SourceDATFilePath was not set");
            }

            _documentSettings = BuildDocumentSettings(settings);
            // Clearing keeps a repeated ConfigureJob from adding the sources twice.
            _sources.Clear();
            // The Opticon source is also given the DAT file's folder.
            var folder = Path.GetDirectoryName(settings.SourceDATFilePath);
            _sources.Add((Guid.NewGuid(), LoadFilePhase, DataSourceSettingsBuilder.Create()
                .ForLoadFile(settings.SourceDATFilePath, folder)
                .WithDefaultDelimiters()
                .WithFirstLineContainingHeaders()
                .WithEndOfLineForWindows()
                .WithStartFromBeginning()
                .WithDefaultEncoding()
                .WithDefaultCultureInfo()));
            // SourceOPTFilePath is passed on as given. Only the DAT path is checked above.
            if (settings.IncludeImages)
            {
                _sources.Add((Guid.NewGuid(), ImageFilePhase, DataSourceSettingsBuilder.Create()
                    .ForOpticonFile(settings.SourceOPTFilePath, folder)
                    .WithDefaultDelimitersForOpticonFile()
                    .WithEndOfLineForWindows()
                    .WithStartFromBeginning()
                    .WithDefaultEncoding()
                    .WithDefaultCultureInfo()));
            }
        }

        internal static ImportDocumentSettings BuildDocumentSettings(ImportJobSettings settings)
        {
            var overlay = ImportDocumentSettingsBuilder.Create();
            // Overlay and AppendOverlay match on the default key field. Any other mode, an unset
            // one included, appends.
            IWithNatives natives = settings.OverwriteModeEnum switch
            {
                OverwriteModeEnum.Overlay => overlay.WithOverlayMode(k => k.WithDefaultKeyField().WithDefaultMultiFieldOverlayBehaviour()),
                OverwriteModeEnum.AppendOverlay => overlay.WithAppendOverlayMode(k => k.WithDefaultKeyField().WithDefaultMultiFieldOverlayBehaviour()),
                _ => overlay.WithAppendMode()
            };
            // A negative index means the column is absent. Natives need IncludeNatives and a path
            // index of 0 or more.
            var images = settings.IncludeNatives && settings.NativeFilePathIndex >= 0
                ? natives.WithNatives(n =>
                {
                    var names = n.WithFilePathDefinedInColumn(settings.NativeFilePathIndex);
                    return settings.NativeFileNameIndex >= 0 ? names.WithFileNameDefinedInColumn(settings.NativeFileNameIndex) : names.WithoutFileNameColumn();
                })
                : natives.WithoutNatives();
            // Images are always auto-numbered, outside a production, without extracted text, and
            // with file type detected.
            var fields = settings.IncludeImages
                ? images.WithImages(i => i.WithAutoNumberImages().WithoutProduction().WithoutExtractedText().WithFileTypeAutoDetection())
                : images.WithoutImages();
            var folders = fields.WithFieldsMapped(f =>
            {
                // A null FieldMappings maps no columns.
                foreach (var mapping in settings.FieldMappings ?? new List<FieldMapping>())
                {
                    f.WithField(mapping.ColumnIndex, mapping.Field);
                }

                if (settings.IncludeExtractedText && settings.ExtractedTextFileIndex >= 0)
                {
                    f.WithExtractedTextField(settings.ExtractedTextFileIndex, t => t.WithExtractedTextInSeparateFiles(e => e.WithEncodingAutoDetection().WithoutTranscript().WithoutFileSize()));
                }
            });
            // A negative folder index leaves folder paths out of the job.
            return settings.RelativityFolderNameIndex >= 0
                ? folders.WithFolders(f => f.WithDefaultRootFolder(p => p.WithFolderPathDefinedInColumn(settings.RelativityFolderNameIndex)))
                : folders.WithoutFolders();
        }

        public async Task<List<ImportError>> Execute(Action<RelOneJobProgress> onProgress, CancellationToken cancellationToken)
        {
            if (_documentSettings == null)
            {
                throw new RelativityApiException("Upload job has not been configured. Execute the ConfigureJob method.");
            }

            // Each Execute call creates a new service job with a fresh id, even for the same
            // configuration.
            var jobId = Guid.NewGuid();
            var report = new JobCompleteReportRelOne { ImportJobId = jobId, StartTime = DateTime.Now };
            var route = $"workspaces/{_settings.WorkspaceId}/import-jobs/{jobId}";
            try
            {
                // The calls run in order: create, configure, attach each source, then begin, so
                // the job begins only once all sources are attached. Check turns a refused call
                // into an exception that is handled below.
                Check(await _importApi.CallImportService<Response>(HttpMethod.Post, route, new { applicationName = _settings.ClientName, correlationID = _settings.ClientName }).ConfigureAwait(false));
                Check(await _importApi.CallImportService<Response>(HttpMethod.Post, route + "/documents-configurations", new { importSettings = _documentSettings }).ConfigureAwait(false));
                foreach (var source in _sources)
                {
                    Check(await _importApi.CallImportService<Response>(HttpMethod.Post, $"{route}/sources/{source.Id}", new { dataSourceSettings = source.Settings }).ConfigureAwait(false));
                }

                Check(await _importApi.CallImportService<Response>(HttpMethod.Post, route + "/begin", new { }).ConfigureAwait(false));
                OnJobMessage?.Invoke(this, new JobMessage { Message = $"Import job {jobId} began in workspace {_settings.WorkspaceId}" });

                ImportDetails details;
                while (true)
                {
                    // Each pass makes two calls plus one per source. The finished test uses
                    // details, which is read before progress.
                    details = Check(await _importApi.CallImportService<ValueResponse<ImportDetails>>(HttpMethod.Get, route + "/details").ConfigureAwait(false)).Value;
                    var progress = Check(await _importApi.CallImportService<ValueResponse<ImportProgress>>(HttpMethod.Get, route + "/progress").ConfigureAwait(false)).Value;
                    var phase = await CurrentPhase(route).ConfigureAwait(false);
                    // The last progress report is sent before the loop ends, so listeners see the
                    // finished state.
                    Report(jobId, report.StartTime, details.State, progress, phase, onProgress);
                    if (details.IsFinished)
                    {
                        break;
                    }

                    // Cancellation is checked only between polls. The answer to the cancel call is
                    // not checked before rethrowing.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        await _importApi.CallImportService<Response>(HttpMethod.Post, route + "/cancel", new { }).ConfigureAwait(false);
                        cancellationToken.ThrowIfCancellationRequested();
                    }

                    // The delay ignores the token, so cancellation can wait up to one PollInterval
                    // plus a poll.
                    await Task.Delay(PollInterval).ConfigureAwait(false);
                }

                foreach (var source in _sources)
                {
                    // Start 0 with length int.MaxValue reads all item errors of a source at once.
                    // The rows join one list in source order.
                    var errors = Check(await _importApi.CallImportService<ValueResponse<ImportErrors>>(HttpMethod.Get, $"{route}/sources/{source.Id}/itemerrors?start=0&length={int.MaxValue}").ConfigureAwait(false)).Value;
                    report.ErrorRows.AddRange(errors.Errors);
                }

                // This is sent for every finished state, and its answer is not checked.
                await _importApi.CallImportService<Response>(HttpMethod.Post, route + "/end", new { }).ConfigureAwait(false);
                report.EndTime = DateTime.Now;
                // Any finished state other than Completed, Canceled or Failed among them, raises
                // OnFatalException with the item errors still filled in.
                if (details.State != ImportState.Completed)
                {
                    report.FatalException = new RelativityApiException($"Import job {jobId} ended as {details.State}");
                    OnFatalException?.Invoke(this, report);
                }
                else
                {
                    OnComplete?.Invoke(this, report);
                }

                return report.ErrorRows;
            }
            catch (OperationCanceledException)
            {
                // Cancellation reaches the caller without raising OnFatalException or OnComplete.
                throw;
            }
            catch (Exception ex)
            {
                Log.Error($"RelativityOne import job {jobId} failed: {ex.ToLogMessage()}");
                report.FatalException = ex;
                report.EndTime = DateTime.Now;
                OnFatalException?.Invoke(this, report);
                // Failures are reported through the event and the return value. The rows read so
                // far, possibly none, are returned.
                return report.ErrorRows;
            }
        }

        private async Task<string> CurrentPhase(string route)
        {
            foreach (var source in _sources)
            {
                var state = Check(await _importApi.CallImportService<ValueResponse<DataSourceDetails>>(HttpMethod.Get, $"{route}/sources/{source.Id}/details").ConfigureAwait(false)).Value.State;
                // The first source not yet done names the phase. CompletedWithItemErrors counts as
                // done.
                if (state != DataSourceState.Completed && state != DataSourceState.CompletedWithItemErrors)
                {
                    return source.Phase;
                }
            }

            // When all sources are done, the last source's phase is used. ConfigureJob always adds
            // the load-file source, so Last finds an element.
            return _sources.Last().Phase;
        }

        private void Report(Guid jobId, DateTime start, ImportState state, ImportProgress progress, string phase, Action<RelOneJobProgress> onProgress)
        {
            // Errored rows count as processed: 150 imported and 50 errored out of 400 give 200
            // processed, or 50 percent.
            var processed = progress.ImportedRecords + progress.ErroredRecords;
            OnProcessProgress?.Invoke(this, new JobStatus
            {
                ProcessID = jobId,
                StartTime = start,
                TotalRecords = progress.TotalRecords,
                TotalRecordsProcessed = processed,
                TotalRecordsProcessedWithErrors = progress.ErroredRecords
            });
            // Completed reports 100 whatever the counts. A zero total reports 0 instead of
            // dividing by zero.
            onProgress?.Invoke(new RelOneJobProgress
            {
                Phase = phase,
                State = ToJobState(state),
                TotalItems = progress.TotalRecords,
                ProcessedItems = processed,
                ErroredItems = progress.ErroredRecords,
                PercentComplete = state == ImportState.Completed ? 100 : progress.TotalRecords == 0 ? 0 : 100.0 * processed / progress.TotalRecords
            });
        }

        /// <summary>
        /// Idle counts as Configured, the pending completion states as Importing, and
        /// InvalidConfiguration as Failed. Unlisted states give Unknown.
        /// </summary>
        internal static JobState ToJobState(ImportState state)
        {
            switch (state)
            {
                case ImportState.New:
                    return JobState.New;
                case ImportState.Configured:
                case ImportState.Idle:
                    return JobState.Configured;
                case ImportState.Scheduled:
                    return JobState.Scheduled;
                case ImportState.Inserting:
                case ImportState.PendingCompletion_Scheduled:
                case ImportState.PendingCompletion_Inserting:
                    return JobState.Importing;
                case ImportState.Paused:
                    return JobState.Paused;
                case ImportState.Completed:
                    return JobState.Completed;
                case ImportState.Failed:
                case ImportState.InvalidConfiguration:
                    return JobState.Failed;
                case ImportState.Canceled:
                    return JobState.Canceled;
                default:
                    return JobState.Unknown;
            }
        }

        private static T Check<T>(T response) where T : Response
        {
            // A null response counts as refused. Its code and message then appear blank in the
            // exception text.
            if (response == null || !response.IsSuccess)
            {
                throw new RelativityApiException($"Import service refused the call: {response?.ErrorCode} {response?.ErrorMessage}");
            }

            return response;
        }
    }
}
