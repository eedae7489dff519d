using System.Collections.Generic;
using Relativity.Import.V1.Models.Settings;
using VELMELIA.RelativityApi.Common.Enums;

namespace VELMELIA.RelativityOneApi.Import
{
    /// <summary>
    /// Settings of one cloud import: the load file (and image file) to read, the column indexes of
    /// the native path, file name, text and folder, and the field mappings. An index of -1 means
    /// the column is absent.
    /// </summary>
    public class ImportJobSettings
    {
        public int WorkspaceId { get; set; }
        public string ClientName { get; set; }
        public string FileShareRoot { get; set; }
        public string FileShareRelativePath { get; set; }
        public string SourceDATFilePath { get; set; }
        public string SourceOPTFilePath { get; set; }
        public int NativeFileNameIndex { get; set; } = -1;
        public int NativeFilePathIndex { get; set; } = -1;
        public int ExtractedTextFileIndex { get; set; } = -1;
        public int RelativityFolderNameIndex { get; set; } = -1;
        public List<FieldMapping> FieldMappings { get; set; } = new List<FieldMapping>();
        public OverwriteModeEnum OverwriteModeEnum { get; set; }
        public bool IncludeExtractedText { get; set; }
        public bool IncludeNatives { get; set; }
        public bool IncludeImages { get; set; }
    }
}
