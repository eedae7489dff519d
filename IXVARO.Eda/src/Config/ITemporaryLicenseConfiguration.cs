/*
 * Exposes whether a temporary license is present and its serial, plus calls to search for one or
 * set it.
 */
namespace IXVARO.Eda.Config
{
    /// <summary>
    /// Implemented by the application 
    /// </summary>
    public interface ITemporaryLicenseConfiguration
    {
        bool HasTemporaryLicense { get; }
        string TemporaryLicenseSerial { get; }
        void SearchForTempLicense();
        void SetTempLicense(string tempSerial);
    }
}
