namespace VELMELIA.RelativityOneApi.Import
{
    /// <summary>
    /// Pairs a workspace's artifact ID with its name.
    /// </summary>
    public class WorkspaceInfo
    {
        public int ArtifactId { get; set; }
        public string Name { get; set; }
    }
}
