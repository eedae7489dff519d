/*
 * Simple user reference; FromRelUserRef copies a services UserRef, giving ArtifactId -1 and a null
 * Name for a null source.
 */
namespace VELMELIA.RelativityApi.Common
{
    public class UserRef
    {
        public int ArtifactId { get; set; }
        public string Name { get; set; }

        internal static UserRef FromRelUserRef(Relativity.Services.User.UserRef userRef)
        {
            return new UserRef { ArtifactId = userRef?.ArtifactID ?? -1, Name = userRef?.Name };
        }
    }
}
