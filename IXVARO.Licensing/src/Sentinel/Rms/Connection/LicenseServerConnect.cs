/*
 * Points the RMS core at a license server by passing the name straight to SetLicenseServer, with
 * no validation here.
 */
namespace IXVARO.Licensing.Sentinel.Rms.Connection;

internal class LicenseServerConnect : ILicenseServerConnect
{
    private readonly IRmsCore RmsCore;

    public LicenseServerConnect(IRmsCore rmsCore)
    {
        RmsCore = rmsCore;
    }

    public void Connect(string licenseServer)
    {
        RmsCore.SetLicenseServer(licenseServer);
    }
}
