/*
 * Source and target application enums, also used by licensing to check status for a source and
 * target pair. Values follow declaration order from zero, so inserting or reordering members
 * shifts the later ones. Names shared by both enums differ in value: Relativity is 6 as a source
 * but 0 as a target.
 */
namespace DiscoveryPortal.Domain.Jobs;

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
    RelativityOne,
    None,
    Native,
    Ixvaro2RelativityOne,
    CloudExplore,
    CloudSearch,
    Disk,
    ESIAClassic,
    LAWpre10,
    Nuix,
    PriviDor,
    RelativityStructured,
    RelativityTenant,
    RipterProject,
    SelfServiceLoadFile,
    SimpleConcordance,
    Structured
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
    RelativityOne,
    None,
    Disk,
    File,
    LAWpre10,
    RelativityServer,
    RelativityTenant,
    S3,
    Structured,
    ZipFile
}
