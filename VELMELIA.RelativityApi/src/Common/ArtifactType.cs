/*
 * Small copy of an import API artifact type; a null source maps to Id -1 and a null Name.
 */
namespace VELMELIA.RelativityApi.Common
{
    public class ArtifactType
    {
        public int Id { get; private set; }
        public string Name { get; private set; }

        internal static ArtifactType FromRelArtifactType(kCura.Relativity.ImportAPI.Data.ArtifactType artifactType)
        {
            return new ArtifactType { Id = artifactType?.ID ?? -1, Name = artifactType?.Name };
        }
    }
}
