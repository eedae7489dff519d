using IXVARO.Eda.Models;
using System;
using System.Collections.Generic;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    /// <summary>
    /// Settings for one export run into one case, built by IxvaroDocumentWriterFactory from case,
    /// export and agent data.
    /// </summary>
    public class IxvaroDocumentWriterConfig
    {
        public IxvaroDocumentWriterConfig() { }

        public string CaseGuid { get; set; }
        public string CaseHomeDir { get; set; }
        public string CaseName { get; set; }
        public List<string> CustomFields { get; set; }
        /// <summary>
        /// Each name here already carries IxvaroExportDocument.IxvaroTagExtension, matching the tag field
        /// names in the case.
        /// </summary>
        public List<string> Tags { get; set; }
        public DeduplicationMethods DedupMethod { get; set; }
        public DeduplicationMethods EDLCompatibilityDedupMethod { get; set; }
        /// <summary>
        /// Values above 1 turn on the "(No Subject/Filename)" rename of filenames.
        /// </summary>
        public int DirectExportVersion { get; set; }
        public string ExportName { get; set; }
        public int ExportRunCount { get; set; }
        public bool IsDupEnabled { get; set; }
        public bool IsDupExcluded { get; set; }
        public bool IsEdaProcessing { get; set; }
        public string IxvaroCasePath { get; set; }
        public string IxvaroFtmDb { get; set; }
        public TimeZoneInfo TimeZoneInfo { get; set; }
        public string WorkStation { get; set; }
        public int IxvaroSessionId { get; set; }
        public ExportConfig.ExportSetOrderBy[] ExportSetOrderBys { get; set; }
        public bool UseLegacyFolderStructure { get; set; }
        public int MaxDocOrder { get; set; }
        public bool UseNestedFilenames { get; set; }
    }
}
