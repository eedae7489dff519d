/*
 * Builds source selection reports, either by file type or by metadata, from one shared report
 * configuration, each returning a report result.
 */
using DiscoveryPortal.Domain.DataWrangling.Configs;
using DiscoveryPortal.Domain.DataWrangling.Results;

namespace DiscoveryPortal.Domain.DataWrangling;

public interface IReportWranglerRepository
{
    CreateWranglerReportResult CreateSourceSelectionFiletypeReport(SourceSelectionReportConfiguration reportConfig);

    CreateWranglerReportResult CreateSourceSelectionMetadataReport(SourceSelectionReportConfiguration reportConfig);
}
