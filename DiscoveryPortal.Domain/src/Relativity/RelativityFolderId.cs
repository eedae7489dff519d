/*
 * Wraps an int Relativity folder identifier as a value object; implicit conversions let ints and
 * folder ids be passed in place of each other.
 */
using DiscoveryPortal.Common;

namespace DiscoveryPortal.Domain.Relativity
{
    public class RelativityFolderId : IdentityValueObject<int>
    {
        public RelativityFolderId(int id) : base(id)
        {
        }
        
        public static implicit operator int(RelativityFolderId id) => id.value;
        public static implicit operator RelativityFolderId(int folderId) => new RelativityFolderId(folderId);
    }
}
