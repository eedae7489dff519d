/*
 * Lazily produces revocation requests for each activation id. An activation with more license
 * strings than the feature limit is split into one request per license string. Otherwise a single
 * request with no license string covers the whole activation.
 */
using System.Collections.Generic;
using System.Linq;
using IXVARO.Licensing.Sentinel.Rms.LicenseFile;

namespace IXVARO.Licensing.Sentinel.Rms.Deactivation;

internal class RevocationRequestCreator : IRevocationRequestCreator
{
    private readonly ILicenseStringLocator LicenseStringLocator;
    private readonly IRevocationRequestFactory RevocationRequestFactory;
    private readonly IRevocationRequestSizeLimit RevocationRequestSizeLimit;

    public RevocationRequestCreator(ILicenseStringLocator licenseStringLocator, IRevocationRequestFactory revocationRequestFactory, IRevocationRequestSizeLimit revocationRequestSizeLimit)
    {
        LicenseStringLocator = licenseStringLocator;
        RevocationRequestFactory = revocationRequestFactory;
        RevocationRequestSizeLimit = revocationRequestSizeLimit;
    }

    /// <summary>
    /// As an iterator, this runs nothing until enumerated, and it queries the locator again on
    /// every new enumeration.
    /// </summary>
    public IEnumerable<RevocationRequest> CreateRevocationRequests(string licenseServer, string licenseKey, IEnumerable<string> activationIds)
    {
        foreach (var activationId in activationIds)
        {
            var licenseStrings = LicenseStringLocator.GetLicenseStringsForActivationId(licenseServer, activationId);

            // With RevocationRequestSizeLimit's 15, an activation with 16 strings yields 16
            // requests, while one with 15 strings yields a single request with a null license
            // string.
            if (licenseStrings.Count() > RevocationRequestSizeLimit.FeatureLimit)
            {
                foreach (var licenseString in licenseStrings)
                {
                    yield return RevocationRequestFactory.Create(licenseKey, activationId, licenseString);
                }
            }
            else
            {
                yield return RevocationRequestFactory.Create(licenseKey, activationId);
            }
        }
    }
}
