/*
 * Holds the immutable settings a reader run is built from: the case and export to read, batch
 * size, fields to read, identity field, full-text and native-link options and folder handling.
 * Every member marked required must be set when the record is created.
 */
using System.Collections.Generic;
using DiscoveryPortal.Common;
using DiscoveryPortal.Ixvaro;
using DiscoveryPortal.Ixvaro.Fields;

namespace DiscoveryPortal.Jobs.Ixvaro.DataSource
{
    internal record IxvaroDataSourceConfiguration
    {
        public required IxvaroCaseId CaseId { get; init; }

        public required int DocumentBatchSize { get; init; }
        
        public required IxvaroExportId ExportId { get; init; }

        public required bool ExportNativesAsLinks { get; init; }

        public required IReadOnlyCollection<IxvaroFieldId> FieldsToRead { get; init; }

        public required IxvaroField IdentityField { get; init; }

        public required bool IncludeFullText { get; init; }

        public required IxvaroProductionMode ProductionMode { get; init; }

        /// <summary>
        /// Unlike its neighbours this is not required, so it keeps its default value when left
        /// unset.
        /// </summary>
        public DirectoryPath TempTextDirectory { get; init; }

        /// <summary>
        /// Optional, so it may be left null.
        /// </summary>
        public string? VirtualPathRoot { get; init; }

        public required IxvaroExportDefinition IxvaroExportDefinition { get; init; }

        public required bool KeepOriginalFolderStructure { get; init; }
    }
}
