namespace VELMELIA.RelativityOneApi.Folders
{
    /// <summary>
    /// A flat model of a workspace folder; a folder with no parent has ParentFolderId 0.
    /// </summary>
    public class RelOneFolder
    {
        public int ArtifactId { get; set; }
        public string Name { get; set; }
        public int ParentFolderId { get; set; }

        internal static RelOneFolder FromRelFolder(Relativity.Services.Folder.Folder folder)
        {
            return new RelOneFolder
            {
                ArtifactId = folder.ArtifactID,
                Name = folder.Name,
                ParentFolderId = folder.ParentFolder != null ? folder.ParentFolder.ArtifactID : 0
            };
        }
    }
}
