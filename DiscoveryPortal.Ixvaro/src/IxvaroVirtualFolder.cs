namespace DiscoveryPortal.Ixvaro
{
    /// <summary>
    /// A IXVARO virtual folder; HasChildren indicates whether GetVirtualFolderChildren with this Id is
    /// worth calling.
    /// </summary>
    public class IxvaroVirtualFolder
    {
        public int Documents { get; init; }

        public bool HasChildren { get; init; }

        public IxvaroVirtualFolderId Id { get; init; }

        public string Name { get; init; }
    }
}
