/*
 * Treats a license server name as valid exactly when the RMS core can fetch its server info.
 */
using System;
using VELMELIA.Logging;
using IXVARO.Licensing.Sentinel.DataObjects.Info;

namespace IXVARO.Licensing.Sentinel.Rms.Connection;

internal class RmsServerValidator : IServerValidator
{
    private readonly IRmsCore RmsCore;

    public RmsServerValidator(IRmsCore rmsCore)
    {
        RmsCore = rmsCore;
    }

    public bool IsValidLicenseServer(string licenseServer)
    {
        Log.Trace($"Calling RmsServerValidator.IsValidLicenseServer() with licenseServer '{licenseServer}'.");
        // Null or empty names throw instead of returning false; whitespace-only names are passed
        // on to the core.
        if (string.IsNullOrEmpty(licenseServer))
        {
            Log.Trace("ArgumentNullException thrown because licenseServer was null or empty string.");
            throw new ArgumentNullException(nameof(licenseServer));
        }

        try
        {
            Log.Trace("RmsServerValidator.IsValidLicenseServer calling RmsCore.GetServerInfo().");
            RmsCore.GetServerInfo(licenseServer, out RmsServerInfo _);
            return true;
        }
        catch (SentinelCoreLicensingException)
        {
            return false;
        }
    }
}
