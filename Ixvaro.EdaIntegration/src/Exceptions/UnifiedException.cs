namespace Ixvaro.EdaIntegration.Exceptions
{
    using EdaIntegrationContract.Exceptions;
    using EdaIntegrationContract;
    using System.Collections.Generic;
    using EdaIntegrationContract.Exports;
    using IXVARO.EdaData;
    using System.Linq;
    using System;
    /// <summary>
    /// Represents an exception which can originate from Import, Analysis or Export. 
    /// </summary>
    public class UnifiedException : IEdaIntegrationUniqueEntity
    {
        /// <summary>
        /// Describes known exception types which are considered critical
        /// </summary>
        public static List<ExceptionType> CriticalExceptionTypes = new List<ExceptionType>()
        {
            ExceptionType.CaseMappingOther,
            ExceptionType.CaseMappingDataPopulationNotDone,
            ExceptionType.ImportParse,
            ExceptionType.ImportDataNotLoaded
        };

        /// <summary>
        /// Prevents a default instance of the <see cref="UnifiedException" /> class from being created.
        /// </summary>
        private UnifiedException() { }

        /// <summary>
        /// Gets the type of exception it is.
        /// </summary>
        /// <value>
        /// The type of the analysis exception.
        /// </value>
        public ExceptionType AnalysisExceptionType { get; private set; }

        /// <summary>
        /// Gets the date the exception item was created.
        /// </summary>
        public DateTime Created { get; private set; }

        /// <summary>
        /// Gets detail information about the exception item.
        /// </summary>
        public string Detail { get; private set; }

        /// <summary>
        /// Gets the id of the document in question.
        /// </summary>
        public int? DocumentId { get; private set; }

        /// <summary>
        /// Gets the file reference for the document in question.
        /// </summary>
        public string FileReference { get; private set; }

        /// <summary>
        /// Gets the id of the exception item or Id of results table from Lit DB.
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// Gets the primary exception message.
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Gets the <seealso cref="UnifiedExceptionType"/>.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public UnifiedExceptionType Type { get; private set; }

        /// <summary>
        /// INTERNAL ONLY. Gets or sets the export identifier which generated the exception.
        /// </summary>
        internal int ExportId { get; set; }

        /// <summary>
        /// INTERNAL ONLY. Gets or sets the source identifier which generated the exception.
        /// </summary>
        internal int? SourceId { get; set; }

        /// <summary>
        /// DO NOT EXPOSE THIS INFORMATION TO THE END USER. This information will not be stored in EdaIntegration.
        /// </summary>
        /// <value>
        /// The additional information which will not be send to the user interface.
        /// </value>
        internal string Activity { get; set; }

        /// <summary>
        /// Gets or sets the process session identifier.
        /// </summary>
        /// <remarks>INTERNAL ONLY</remarks>
        internal int ProcSessId { get; set; }

        /// <summary>
        /// Maps an analysis exception item to the common shape; a type listed in
        /// CriticalExceptionTypes becomes AnalysisHardFail, any other type AnalysisSoftFail.
        /// </summary>
        public static UnifiedException FromExceptionItem(IExceptionItem exceptionItem)
        {
            // A null item yields null rather than an instance, so callers must check the result.
            if (exceptionItem == null)
            {
                return null;
            }


            // The item is cast to ExceptionItem for Activity, SourceId and ProcSessId, so any
            // other IExceptionItem implementation throws InvalidCastException here. ExportId is
            // set to -1 for analysis items.
            return new UnifiedException
            {
                Type =
                    CriticalExceptionTypes.Contains(exceptionItem.Type)
                        ? UnifiedExceptionType.AnalysisHardFail
                        : UnifiedExceptionType.AnalysisSoftFail,
                Activity = ((ExceptionItem)exceptionItem).Activity,
                AnalysisExceptionType = exceptionItem.Type,
                Created = exceptionItem.Created,
                Detail = exceptionItem.Detail,
                DocumentId = exceptionItem.DocumentId,
                FileReference = exceptionItem.FileReference,
                Id = exceptionItem.Id,
                Message = exceptionItem.Message,
                ExportId = -1,
                SourceId = ((ExceptionItem)exceptionItem).SourceId,
                ProcSessId = ((ExceptionItem)exceptionItem).ProcSessId
            };
        }

        /// <summary>
        /// Builds one record for the export-level failure itself; returns null when the export is
        /// null or has no Exception.
        /// </summary>
        public static UnifiedException FromExport(IExport export)
        {
            if (export?.Exception == null)
            {
                return null;
            }

            // Created uses the last run time when present, otherwise the export's creation time.
            DateTime? lastRun = export.LastRun;
            // DocumentId and SourceId are set to -1 and ExportId to int.MaxValue for the
            // export-level record, unlike per-error records, which carry the error's own ExportId.
            return new UnifiedException
            {
                Type = UnifiedExceptionType.DataPopulationCritical,
                Activity = Activities.Export.ToString(),
                AnalysisExceptionType = ExceptionType.CaseMappingOther,
                Created = lastRun != null
                            ? lastRun.GetValueOrDefault()
                            : export.Created,
                Detail = export.Exception.StackTrace,
                DocumentId = new int?(-1),
                FileReference = string.Empty,
                Id = export.Id,
                Message = export.Exception.Message,
                ExportId = int.MaxValue,
                SourceId = new int?(-1)
            };
        }

        // excludeItems - exclude items with references to documents from stack trace.
        public static ICollection<UnifiedException> FromExportExpanded(IExport export, bool excludeItems = false)
        {
            // A null export gives an empty list instead of a null or an exception.
            IEnumerable<IExportError> exportErrors = export?.Errors.All(null, excludeItems) ?? new List<IExportError>();
            return ConvertExportErrors(export, exportErrors);
        }

        /// <summary>
        /// Paged variant: lastItemId and pageSize are passed straight to Errors.NextPage; a null
        /// export gives an empty list.
        /// </summary>
        public static ICollection<UnifiedException> FromExportExpanded(int lastItemId, int pageSize, IExport export, bool excludeItems = false)
        {
            IEnumerable<IExportError> exportErrors = export?.Errors.NextPage(lastItemId, pageSize, null, excludeItems) ?? new List<IExportError>();
            return ConvertExportErrors(export, exportErrors);
        }

        /// <summary>
        /// Converts each export error into a DataPopulationCritical record, trying to pull the file
        /// name out of its message.
        /// </summary>
        private static ICollection<UnifiedException> ConvertExportErrors(IExport export, IEnumerable<IExportError> exportErrors)
        {
            // With no errors an empty list is returned before export is touched, so a null export
            // only reaches the loop when errors exist.
            if (!exportErrors.Any())
            {
                return new List<UnifiedException>();
            }
            List<UnifiedException> list = new List<UnifiedException>();
            foreach (IExportError exportError in exportErrors)
            {
                string message = exportError.Message;
                string fileReference = string.Empty;
                if (!string.IsNullOrEmpty(message))
                {
                    // Looks for text of the form Export failed for "name". Reason:..., ignoring
                    // case.
                    int start = message.IndexOf("Export failed for \"", System.StringComparison.OrdinalIgnoreCase);
                    if (start >= 0)
                    {
                        // 19 is the length of the search prefix including its opening quote, so
                        // start then points at the first character of the file name.
                        start += 19;
                        // The closing search begins after the name start, so a quote inside the
                        // prefix cannot match.
                        int end = message.IndexOf("\". Reason:", start, System.StringComparison.OrdinalIgnoreCase);
                        // When end equals start the quoted name is empty and fileReference stays
                        // an empty string.
                        if (end > start)
                        {
                            // Example: for Export failed for "a.pdf". Reason: x the match starts
                            // at 0, start becomes 19 and the result is a.pdf.
                            fileReference = message.Substring(start, end - start);
                        }
                    }
                }
                // Message comes from the error itself, so each record carries its own message.
                UnifiedException item = new UnifiedException
                {
                    Type = UnifiedExceptionType.DataPopulationCritical,
                    Activity = Activities.Export.ToString(),
                    AnalysisExceptionType = ExceptionType.CaseMappingOther,
                    Created = ((export.LastRun != null) ? export.LastRun.GetValueOrDefault() : export.Created),
                    Detail = exportError.Detail,
                    DocumentId = new int?(exportError.DocumentId),
                    FileReference = fileReference,
                    Id = exportError.Id,
                    Message = message,
                    ExportId = exportError.ExportId,
                    SourceId = new int?(-1)
                };
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// Maps a single export error as DataPopulation (not critical), keeping the error's own
        /// message, file reference and creation time; null input yields null.
        /// </summary>
        public static UnifiedException FromExportError(IExportError exportError)
        {
            if (exportError == null)
            {
                return null;
            }

            return new UnifiedException
            {
                Type = UnifiedExceptionType.DataPopulation,
                Activity = Activities.Export.ToString(),
                AnalysisExceptionType = ExceptionType.CaseMappingOther,
                Created = exportError.Created,
                Detail = exportError.Detail,
                DocumentId = new int?(exportError.DocumentId),
                FileReference = exportError.FileReference,
                Id = exportError.Id,
                Message = exportError.Message,
                ExportId = exportError.ExportId,
                SourceId = new int?(-1)
            };
        }
    }
}
