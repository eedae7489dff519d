namespace DiscoveryPortal.Jobs.IxvaroToRelativity
{
    /// <summary>
    /// Chooses which file kinds the Ixvaro export includes.
    /// </summary>
    public class RelativityDocumentsOptions
    {
        public bool IncludeFullText { get; set; }
        public bool IncludeImages { get; set; }
        public bool IncludeNatives { get; set; }
    }
}
