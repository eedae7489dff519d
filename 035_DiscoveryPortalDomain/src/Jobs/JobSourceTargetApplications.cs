namespace DiscoveryPortal.Domain.Jobs;

/// <summary>
/// Source and target enums hold different members, so they cannot be cast to each other.
/// </summary>
public enum SourceApplication
{
    Explore,
    IXVARO,
    FileSystem,
    Review,
    Concordance,
    ESIA,
    Relativity,
    LoadFiles,
    CloudConnector,
    RelativityOne
}

public enum TargetApplication
{
    Relativity,
    Review,
    Concordance,
    CloudExplore,
    MoreOptions,
    EsiaDesktop,
    IXVARO,
    RelativityOne
}
