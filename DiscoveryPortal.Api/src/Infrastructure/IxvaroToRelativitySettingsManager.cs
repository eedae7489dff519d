/*
 * Stores and loads per-export Relativity job settings in the machine settings repository, under
 * one string key built from the workspace, case and export ids. Both save methods and the read use
 * the same key builder, so the three ids must match exactly for a saved value to be found again.
 * The classic and RelativityOne save methods write their different configuration types under that
 * same key, and reads always ask for a RelativityJobConfiguration.
 */
using DiscoveryPortal.Domain.Configuration;
using DiscoveryPortal.Domain.Relativity;
using DiscoveryPortal.Jobs;
using DiscoveryPortal.Jobs.IxvaroToRelativity;
using DiscoveryPortal.Jobs.IxvaroToRelativityOne;
using DiscoveryPortal.Jobs.Relativity;
using DiscoveryPortal.Ixvaro;

namespace DiscoveryPortal.Api.Infrastructure;

public sealed class IxvaroToRelativitySettingsManager
{
    private readonly IMachineSettingsRepository settingsRepository;

    public IxvaroToRelativitySettingsManager(
        IMachineSettingsRepository ixvaroToRelativitySettingsRepository
    )
    {
        settingsRepository = ixvaroToRelativitySettingsRepository;
    }

    public RelativityJobConfiguration GetRelativityJobConfiguration(
        RelativityWorkspaceId relativityWorkspaceId,
        IxvaroCaseId ixvaroCaseId,
        IxvaroExportId ixvaroExportId
    )
    {
        string key = GetKey(relativityWorkspaceId, ixvaroCaseId, ixvaroExportId);

        RelativityJobConfiguration settings = settingsRepository
            .Get<RelativityJobConfiguration>(key);

        return settings;
    }

    public void SaveRelativityJobConfiguration(
        RelativityWorkspaceId relativityWorkspaceId,
        IxvaroCaseId ixvaroCaseId,
        IxvaroExportId ixvaroExportId,
        IxvaroRelativityConfiguration relativityConfiguration
    )
    {
        string key = GetKey(relativityWorkspaceId, ixvaroCaseId, ixvaroExportId);
        settingsRepository.Set(key, relativityConfiguration);
    }


    public void SaveRelativityOneJobConfiguration(
        RelativityWorkspaceId relativityWorkspaceId,
        IxvaroCaseId ixvaroCaseId,
        IxvaroExportId ixvaroExportId,
        IxvaroRelativityOneConfiguration relativityConfiguration
    )
    {
        string key = GetKey(relativityWorkspaceId, ixvaroCaseId, ixvaroExportId);
        settingsRepository.Set(key, relativityConfiguration);
    }

    /// <summary>
    /// The key joins the ids' string forms with a fixed prefix; ids whose strings are "5", "7" and
    /// "9" give "rjc:5:7;9".
    /// </summary>
    private string GetKey(
        RelativityWorkspaceId relativityWorkspaceId,
        IxvaroCaseId ixvaroCaseId,
        IxvaroExportId ixvaroExportId
    )
    {
        return $"rjc:{relativityWorkspaceId}:{ixvaroCaseId};{ixvaroExportId}";
    }
}
