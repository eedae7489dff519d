/*
 * Reports whether a job can run against the given case and export.
 */
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Ixvaro;

namespace DiscoveryPortal.Jobs.Ixvaro.DataSource;

internal interface IIxvaroReadyToRun
{
    bool ReadyToRun(JobDefinitionId jobDefinitionId, IxvaroCaseId ixvaroCaseId, IxvaroExportId ixvaroExportId);
}
