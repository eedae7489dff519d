/*
 * Plain settings holder; LicenseManagerFactory copies both values into the library's
 * LicenseConfiguration.
 */
namespace IXVARO.Eda.Services.Licensing
{
    public class LicensingConfiguration
    {
        public string LicenseServer { get; set; }
        public string TemporarySerial { get; set; }
    }
}
