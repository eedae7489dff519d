/*
 * Contract for checking in one feature, or every feature, on a license server.
 */
namespace IXVARO.Licensing.Sentinel.Rms.Licenses
{
    internal interface IRmsCheckInLicense
    {
        void CheckIn(string licenseServer, string featureName);

        void CheckInAll(string licenseServer);

    }
}
