using System;
using DiscoveryPortal.Common;

namespace DiscoveryPortal.Ixvaro
{
    /// <summary>
    /// Wraps the Guid of a virtual folder, convertible to and from Guid so it can be passed to and
    /// from the IXVARO interop.
    /// </summary>
    public class IxvaroVirtualFolderId : IdentityValueObject<Guid>
    {
        public IxvaroVirtualFolderId(Guid value)
            : base(value)
        {
        }

        /// <summary>
        /// Reads the wrapped value directly; a null instance throws a NullReferenceException here.
        /// </summary>
        public static implicit operator Guid(IxvaroVirtualFolderId id)
        {
            return id.value;
        }

        public static implicit operator IxvaroVirtualFolderId(Guid folderId)
        {
            return new IxvaroVirtualFolderId(folderId);
        }
    }
}
