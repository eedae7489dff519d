/*
 * Holds init-only export settings: two inclusion flags plus the target case name and project ini.
 */
namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    public sealed class LegacyExportConfiguration
    {
        public bool IncludeAllFilteredItems { get; init; }
        public bool IncludeEntireEmailThread { get; init; }
        public string TargetIxvaroCaseName { get; init; }
        public string TargetIxvaroCaseProjectIni { get; init; }
    }
}
