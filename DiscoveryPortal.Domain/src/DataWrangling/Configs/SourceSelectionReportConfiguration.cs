/*
 * A report job configuration holding file IDs grouped by file type and a report path;
 * FileMetadataByFiletype stays settable after construction.
 */
using DiscoveryPortal.Domain.DataWrangling.DataObjects;
using DiscoveryPortal.Domain.Jobs;

namespace DiscoveryPortal.Domain.DataWrangling.Configs;

public sealed record SourceSelectionReportConfiguration(
    JobDefinitionId JobId,
    IDictionary<string, IList<int>> FileIdsByFiletype,
    string ReportPath
) : JobConfiguration
{
    public IDictionary<string, IList<FileMetadata>> FileMetadataByFiletype { get; set; }
}
