using System.Collections.Generic;
using System.Linq;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Relativity;
using DiscoveryPortal.Jobs.Ixvaro;
using DiscoveryPortal.Jobs.Relativity;
using DiscoveryPortal.Ixvaro;

namespace DiscoveryPortal.Jobs.IxvaroToRelativity
{
    /// <summary>
    /// Settings for moving documents from a Ixvaro case export into a Relativity workspace. Being a
    /// record, copies made with "with" share the same MappedFields collection and nested settings
    /// objects.
    /// </summary>
    public sealed record IxvaroToRelativityConfiguration : JobConfiguration, IIxvaroSourceJobConfiguration
    {
        /// <summary>
        /// The <see cref="IxvaroCaseId"/> for the <see cref="IxvaroCase"/> containing the 
        /// <see cref="IxvaroDocument"/>s to be migrated.
        /// </summary>
        public IxvaroCaseId IxvaroCaseId { get; init; }

        /// <summary>
        /// Batch size for Ixvaro document processing. 
        /// Controls how many documents are processed together (query, staging, queuing).
        /// Default: 1000
        /// </summary>
        public int IxvaroDocumentBatchSize { get; init; } = 1000;

        /// <summary>
        /// The <see cref="IxvaroExportDefinition"/> defining the export created to obtain the 
        /// <see cref="IxvaroDocument"/>s to be migrated.
        /// </summary>
        public IxvaroExportDefinition IxvaroExportDefinition { get; init; }

        /// <summary>
        /// The <see cref="IxvaroExportId"/> for the <see cref="IxvaroExport"/> created to obtain the 
        /// <see cref="IxvaroDocument"/>s to be migrated.
        /// </summary>
        public IxvaroExportId IxvaroExportId { get; init; }

        /// <summary>
        /// Configuration defining information about the <see cref="IxvaroExport"/> to be created
        /// </summary>
        public IxvaroExportJobConfiguration IxvaroExportJobConfiguration { get; init; }

        /// <summary>
        /// Defines the mapping between source (<see cref="IxvaroField"/>s) and target 
        /// <see cref="RelativityField"/>s. 
        /// </summary>
        public IReadOnlyCollection<IxvaroToRelativityFieldMapping> MappedFields { get; set; }

        /// <summary>
        /// Configuration defining settings for the <see cref="RelativityWorkspaceId"/> to install records into
        /// </summary>
        public RelativityJobConfiguration RelativityConfiguration { get; init; }

        /// <summary>
        /// Folder in Relativity where the documents will be migrated.
        /// </summary>
        public string RelativityFolder { get; init; }

        /// <summary>
        /// Identifier for the Relativity workspace where the documents will be migrated.
        /// </summary>
        public RelativityWorkspaceId RelativityWorkspaceId { get; init; }

        #region Overrides

        /// <summary>
        /// Builds a multi-line, tab-indented summary for logs. It reads IxvaroExportDefinition, its
        /// TextPriorities, MappedFields and RelativityConfiguration without null checks, so each
        /// must be set before this is called.
        /// </summary>
        public override string ToString()
        {
            var builder = new System.Text.StringBuilder();
            builder.AppendLine($"{nameof(IxvaroToRelativityConfiguration)}");
            // The doubled braces print literal braces around the id, as in "IxvaroCaseId: {42}".
            builder.AppendLine($"\t{nameof(this.IxvaroCaseId)}: {{{this.IxvaroCaseId}}}");
            builder.AppendLine($"\t{nameof(this.IxvaroDocumentBatchSize)}: {this.IxvaroDocumentBatchSize}");
            builder.AppendLine($"\tExport Definition:");
            builder.AppendLine($"\t\tExportPath: '{this.IxvaroExportDefinition.ExportPath}'");
            builder.AppendLine($"\t\tIncludeFullText: {this.IxvaroExportDefinition.IncludeFullText}");
            builder.AppendLine($"\t\tIncludeImages: {this.IxvaroExportDefinition.IncludeImages}");
            builder.AppendLine($"\t\tIncludeNatives: {this.IxvaroExportDefinition.IncludeNatives}");
            builder.AppendLine($"\t\tIncludeRecordsForTaggedDocumentsTag: {this.IxvaroExportDefinition.IncludeRecordsForTaggedDocumentsTag}");
            builder.AppendLine($"\t\tIncludeRecordsWithoutAFile: {this.IxvaroExportDefinition.IncludeRecordsWithoutAFile}");
            builder.AppendLine($"\t\tName: '{this.IxvaroExportDefinition.Name}'");
            builder.AppendLine($"\t\tSelectedTagName: '{this.IxvaroExportDefinition.SelectedTagName}'");

            // Append rather than AppendLine, so the header ends its line either through the blank
            // AppendLine below or through the " <NONE>" suffix.
            builder.Append($"\t\tTextPriorities:");
            // An empty sequence prints "TextPriorities: <NONE>" on one line instead of a bare
            // header.
            if (this.IxvaroExportDefinition.TextPriorities.Any())
            {
                builder.AppendLine();
                // Priorities are listed in enumeration order, one per line, indented one level
                // deeper than the header.
                foreach (var textPriority in this.IxvaroExportDefinition.TextPriorities)
                {
                    builder.AppendLine($"\t\t\t{textPriority}");
                }
            }
            else
            {
                builder.AppendLine(" <NONE>");
            }

            // Same pattern as TextPriorities, so an empty mapping set prints "MappedFields:
            // <NONE>".
            builder.Append($"\tMappedFields:");
            if (this.MappedFields.Any())
            {
                builder.AppendLine();
                foreach (var mapping in this.MappedFields)
                {
                    // Each mapping prints both ids and names, since only ids or only names would
                    // not be enough to tell a mapping apart.
                    builder.AppendLine($"\t\tSource - Id: '{mapping.Source.Id}', Name: '{mapping.Source.Name}'; " +
                                       $"Target - Id: '{mapping.Target.Id}', Name: '{mapping.Target.Name}'");
                }
            }
            else
            {
                builder.AppendLine(" <NONE>");
            }


            builder.AppendLine($"\t{nameof(this.RelativityConfiguration)}:");
            // The label reads "ErrorRecoverMode" while the property is ErrorRecoveryMode, so
            // searches of log output must use the label text.
            builder.AppendLine($"\t\tErrorRecoverMode: {this.RelativityConfiguration.ErrorRecoveryMode}");
            builder.AppendLine($"\t\tNativeFileMode: {this.RelativityConfiguration.NativeFileMode}");
            builder.AppendLine($"\t\tOverwriteMode: {this.RelativityConfiguration.OverwriteMode}");
            builder.AppendLine($"\t{nameof(this.RelativityFolder)}: '{this.RelativityFolder}'");
            builder.AppendLine($"\t{nameof(this.RelativityWorkspaceId)}: {this.RelativityWorkspaceId}");

            return builder.ToString();
        }

        #endregion
    }
}
