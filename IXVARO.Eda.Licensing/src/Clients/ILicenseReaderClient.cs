/*
 * Read-only queries on one EdaLicense: its count, whether any exist, and whether it is unlimited.
 */
namespace IXVARO.Eda.Licensing.Clients
{
    internal interface ILicenseReaderClient
    {
        long GetLicenseCount(EdaLicense license);

        bool HasLicenses(EdaLicense license);
 
        bool IsUnlimited(EdaLicense license);
    }
}
