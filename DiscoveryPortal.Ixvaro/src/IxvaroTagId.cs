using DiscoveryPortal.Common;

namespace DiscoveryPortal.Ixvaro
{
    /// <summary>
    /// Provides and identity value object to represent a IXVARO Pre-Discovery tag unique ID.
    /// </summary>
    [System.Serializable]
    public sealed class IxvaroTagId : IdentityValueObject<string>
    {
        /// <summary>
        /// Wraps the IXVARO tag ID string so that tag IDs stay distinct from other string identifiers.
        /// </summary>
        public IxvaroTagId(string value)
            : base(value)
        {
        }

        /// <summary>
        /// Reads the wrapped value directly; a null IxvaroTagId throws a NullReferenceException here.
        /// </summary>
        public static implicit operator string(IxvaroTagId id)
        {
            return id.value;
        }

        public static implicit operator IxvaroTagId(string id)
        {
            return new IxvaroTagId(id);
        }
    }
}
