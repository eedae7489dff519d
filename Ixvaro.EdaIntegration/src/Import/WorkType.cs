namespace Ixvaro.EdaIntegration.Import
{
    /// <summary>
    /// Represents the kind of Import to process
    /// </summary>
    public enum WorkType
    {
        /// <summary>
        /// Start a new Import session
        /// </summary>
        StartImport,
        /// <summary>
        /// ReProcess a session at the inventory phase
        /// </summary>
        ReInventory,
        /// <summary>
        /// ReProcess a session at the analysis phase
        /// </summary>
        ReAnalysis,
        /// <summary>
        /// ReProcess a session at the Export phase
        /// </summary>
        ReExport
    }
}
