using System.Collections.Generic;

namespace DiscoveryPortal.Ixvaro
{
    /// <summary>
    /// Provides a record for a IXVARO Pre-Discovery export definition.
    /// </summary>
    public sealed record IxvaroExportDefinition
    {
        /// <summary>
        /// Gets or initializes the IXVARO Unique ID representing a IXVARO Case.
        /// </summary>
        public IxvaroCaseId CaseId { get; init; }

        /// <summary>
        /// Gets or initializes a value for the export path where the export files will be created.
        /// </summary>
        public string ExportPath { get; init; }

        /// <summary>
        /// Gets or initializes a value indicating what type of containing folder (if any) to create for images files.
        /// </summary>
        public ImagesOutputFormat ImagesOutputFormat { get; init; }

        /// <summary>
        /// Gets or initializes a value indicating whether the export should include full text.
        /// </summary>
        public bool IncludeFullText { get; init; }

        /// <summary>
        /// Gets or initializes a value indicating whether the export should include images.
        /// </summary>
        public bool IncludeImages { get; init; }

        /// <summary>
        /// Gets or initializes a value indicating whether the export should include natives.
        /// </summary>
        public bool IncludeNatives { get; init; }

        /// <summary>
        /// Gets or initializes a value that represents the tag name.
        /// Only records with this tag will be included if a file is tagged.
        /// </summary>
        public string IncludeRecordsForTaggedDocumentsTag { get; init; }

        /// <summary>
        /// Gets or initializes a value indicating whether the export should include records without a file, such as control records.
        /// </summary>
        public bool IncludeRecordsWithoutAFile { get; init; }

        /// <summary>
        /// Gets or initializes the name for this export definition.
        /// </summary>
        public string Name { get; init; }

        /// <summary>
        /// Gets or initializes a value for the tag used by the export to filter documents.
        /// </summary>
        public string SelectedTagName { get; init; }

        /// <summary>
        /// Gets or initializes a value indicating whether to keep the original folder structure.
        /// </summary>
        public bool KeepOriginalFolderStructure { get; init; }

        /// <summary>
        /// Gets or initializes an optional override for the text priority order.
        /// </summary>
        public IReadOnlyCollection<TextPriority> TextPriorities { get; init; }

    }
}
