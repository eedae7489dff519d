/*
 * Pairs a license with its in-use and total counts, and InUseUnknown is the constant -1.
 */
namespace IXVARO.Eda.Licensing
{
    public sealed class LicenseInfo
    {
        public const int InUseUnknown = -1;
        public long InUse { get; set; }

        public EdaLicense License { get; set; }

        public long TotalLicenses { get; set; }
    }
}
