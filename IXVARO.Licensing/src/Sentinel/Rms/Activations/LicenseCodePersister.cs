/*
 * Installs license codes on a license server. The locator splits the input text into separate
 * codes, and each code is installed through the RMS core in turn. Core licensing failures are
 * turned into duplicate or invalid license code exceptions.
 */
using System.Linq;
using VELMELIA.Logging;
using Strings = IXVARO.Licensing.Common.Strings;

namespace IXVARO.Licensing.Sentinel.Rms.Activations;

internal class LicenseCodePersister : ILicenseCodePersister
{
    private readonly ILicenseCodeLocator LicenseCodeLocator;
    private readonly IRmsCore RmsCore;

    public LicenseCodePersister(IRmsCore rmsCore, ILicenseCodeLocator licenseCodeLocator)
    {
        RmsCore = rmsCore;
        LicenseCodeLocator = licenseCodeLocator;
    }

    public void AddLicenseCode(string licenseServer, string licenseCode)
    {
        if (licenseCode == null)
        {
            throw new System.ArgumentNullException(nameof(licenseCode));
        }
        ActivateLicenseCode(licenseServer, licenseCode);
    }

    private void ActivateLicenseCode(string licenseServer, string licenseString)
    {
        var licenseCodes = LicenseCodeLocator.GetLicenseCodes(licenseString);

        // Input that yields no codes is rejected before anything is installed.
        if (!licenseCodes.Any())
        {
            throw new InvalidLicenseCodeException(new LicensingCoreException(Strings.Exceptions.NoValidLicenseCodes));
        }

        // Codes are installed one at a time, so an exception on a later code leaves the earlier
        // codes installed.
        foreach (var licenseCode in licenseCodes)
        {
            AddCode(licenseServer, licenseCode);
        }
    }

    private void AddCode(string licenseServer, string licenseCode)
    {
        try
        {
            RmsCore.InstallLicenses(licenseServer, licenseCode);
        }
        catch (SentinelCoreLicensingException exception)
        {
            // An already-activated code becomes DuplicateLicenseCodeException; any other core
            // error is wrapped as InvalidLicenseCodeException.
            if (RmsStatusHelper.IsLicenseCodeAlreadyActivated(exception.ErrorCode))
            {
                throw new DuplicateLicenseCodeException();
            }

            throw new InvalidLicenseCodeException(exception);
        }
    }
}
