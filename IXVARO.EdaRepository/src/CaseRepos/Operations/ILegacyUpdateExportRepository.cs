namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    /// <summary>
    /// Reads exports stored in the older configuration so they can be upgraded.
    /// </summary>
    public interface ILegacyUpdateExportRepository
    {
        /// <summary>
        /// For updating old exports to the new configuration that can read any case type
        /// </summary>
        LegacyExportConfiguration GetLegacyExportConfiguration(int exportId);
    }
}
