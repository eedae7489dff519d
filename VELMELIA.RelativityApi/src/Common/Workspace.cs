namespace VELMELIA.RelativityApi.Common
{
    /// <summary>
    /// Defines a Workspace object.
    /// </summary>
    public class Workspace
    {
        /// <summary>
        /// Gets the ArtifactID of the Workspace.
        /// </summary>
        public int ArtifactID { get; private set; }

        /// <summary>
        /// Gets the ArtifactTypeId of the Workspace.
        /// </summary>
        public int ArtifactTypeId { get; private set; }

        /// <summary>
        /// Gets the DocumentPath of the Workspace.
        /// </summary>
        public string DocumentPath { get; private set; }

        /// <summary>
        /// Gets the DownloadHandlerURL of the Workspace.
        /// </summary>
        public string DownloadHandlerURL { get; private set; }

        /// <summary>
        /// Gets the MatterArtifactID of the Workspace.
        /// </summary>
        public int MatterArtifactID { get; private set; }

        /// <summary>
        /// Gets the Name of the Workspace.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the ParentArtifactID of the Workspace.
        /// </summary>
        public int ParentArtifactID { get; private set; }

        /// <summary>
        /// Gets the RootArtifactID of the Workspace.
        /// </summary>
        public int RootArtifactID { get; private set; }

        /// <summary>
        /// Gets the RootFolderID of the Workspace.
        /// </summary>
        public int RootFolderID { get; private set; }

        /// <summary>
        /// Gets the StatusCodeArtifactID of the Workspace.
        /// </summary>
        public int StatusCodeArtifactID { get; private set; }


        /// <summary>
        /// Converts a <see cref="kCura.Relativity.ImportAPI.Data.Workspace"/> object to a <see cref="Workspace"/> object.
        /// </summary>
        /// <param name="workspace">The workspace object to convert.</param>
        /// <returns>The converted workspace object.</returns>
        internal static Workspace FromRelWorkspace(kCura.Relativity.ImportAPI.Data.Workspace workspace)
        {
            // Copies each field one to one so callers never depend on the import service's own
            // workspace type. The source object must not be null, because its members are read
            // with no check. String fields such as DocumentPath, DownloadHandlerURL and Name keep
            // whatever value the source holds, including null. The setters are private, so this
            // factory is the only place outside the class that fills an instance.
            return new Workspace
            {
                ArtifactID = workspace.ArtifactID,
                ArtifactTypeId = workspace.ArtifactTypeId,
                DocumentPath = workspace.DocumentPath,
                DownloadHandlerURL = workspace.DownloadHandlerURL,
                MatterArtifactID = workspace.MatterArtifactID,
                Name = workspace.Name,
                ParentArtifactID = workspace.ParentArtifactID,
                RootArtifactID = workspace.RootArtifactID,
                RootFolderID = workspace.RootFolderID,
                StatusCodeArtifactID = workspace.StatusCodeArtifactID,
            };
        }
    }
}
