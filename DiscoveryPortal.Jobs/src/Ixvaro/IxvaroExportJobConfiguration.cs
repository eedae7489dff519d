/*
 * Holds the settings of an IXVARO export job. KeepOriginalFolderStructure and TextPriorities can
 * only be set during initialisation, and the folder flag defaults to false. The other properties
 * stay settable, and IncludeRecordTag may be null.
 */
using System.Collections.Generic;
using DiscoveryPortal.Jobs.IxvaroToRelativity;
using DiscoveryPortal.Ixvaro;

namespace DiscoveryPortal.Jobs.Ixvaro
{
    public sealed record IxvaroExportJobConfiguration
    {
        public string SelectedTagName { get; set; }
        public string ExportPath { get; set; }
        public bool IncludeRecordsWithoutAFile { get; set; }
        public string? IncludeRecordTag { get; set; }
        public bool KeepOriginalFolderStructure { get; init; } = false;
        public RelativityDocumentsOptions RelativityDocumentsOptions { get; set; }
        public IReadOnlyCollection<TextPriority> TextPriorities { get; init; }
    }
}
