using DiscoveryPortal.Common;

namespace DiscoveryPortal.Ixvaro
{
    /// <summary>
    /// Identity value object that wraps the IXVARO export ID string, convertible to and from a plain
    /// string.
    /// </summary>
    public class IxvaroExportId : IdentityValueObject<string>
    {
        public IxvaroExportId(string value)
            : base(value)
        {
        }

        public static implicit operator string(IxvaroExportId exportId)
        {
            return exportId.value;
        }

        public static implicit operator IxvaroExportId(string value)
        {
            return new IxvaroExportId(value);
        }
    }
}
