namespace DiscoveryPortal.Infrastructure.DataWrangling
{
    /// <summary>
    /// Type names (as ApiUtilities.TypeString writes them) of files that are not filtered.
    /// </summary>
    internal static class FiletypeNames
    {
        public const string Bin = "Bin";

        public const string Link = "Link";
    }
}
