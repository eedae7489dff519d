/*
 * Contract that adds one license code to a named license server.
 */
namespace IXVARO.Licensing.Sentinel.Rms.Activations
{
    internal interface ILicenseCodePersister
    {
        void AddLicenseCode(string licenseServer, string licenseCode);
    }
}
