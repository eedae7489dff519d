using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Licensing;
using VELMELIA.Logging;

using System;
using System.Configuration;
using System.Web.Http;

namespace DiscoveryPortal.Api.Licensing;

/// <summary>
/// This class is the API controller for licensing-related requests.
/// </summary>
/// <param name="licenseManager">Required service allowing for the the retrieval of licensing information.</param>
[RoutePrefix( "api/license" )]
public class LicensingController( LicenseManager licenseManager ) : Infrastructure.PortalController
{
    /// <summary>
    /// This method handles retrieving the license configuration. 
    /// </summary>
    /// <returns>JSON representing the current licensing configuration.</returns>
    [HttpGet]
    [Route( "" )]
    public IHttpActionResult GetConfiguration()
    {
        try
        {
            Domain.Licensing.LicenseConfiguration configuration = licenseManager.GetConfiguration();
            // The stored configuration is tested on every read so the response always carries its
            // current validity alongside the saved values.
            Domain.Licensing.LicenseTestResult    result        = licenseManager.TestConfiguration( configuration );

            return Ok( LicenseConfigurationResponse.Create( configuration, result ) );
        }
        catch ( Exception error )
        {
            Log.Error( $"Failed to retrieve licensing configuration, error: {error.ToLogMessage()}" );
            return InternalServerError( error );
        }
    }

    /// <summary>
    /// This method handles saving the license configuration.
    /// </summary>
    /// <param name="licenseConfiguration">The configuration to save.</param>
    /// <returns>Nothing when the call succeeds.</returns>
    [HttpPost]
    [Route( "" )]
    public IHttpActionResult SaveConfiguration( LicenseConfiguration licenseConfiguration )
    {
        try
        {
            // Conversion happens before saving, so a request body that cannot be turned into the
            // domain form is never persisted and ends in a server error instead.
            Domain.Licensing.LicenseConfiguration configuration = licenseConfiguration.ToDomain();

            licenseManager.SaveConfiguration( configuration );

            // The response echoes the submitted configuration as received, not a value read back
            // after saving.
            return Created( "api/license", licenseConfiguration );
        }
        catch ( Exception error )
        {
            Log.Error( $"Failed to save licensing configuration, error: {error.ToLogMessage()}" );
            return InternalServerError( error );
        }
    }

    /// <summary>
    /// This method handles testing license information.
    /// </summary>
    /// <param name="licenseConfiguration">The license configuration to test.</param>
    /// <returns>Information describing whether or not the provided configuration data can be utilized by the portal.</returns>
    [HttpGet]
    [Route( "test" )]
    public IHttpActionResult TestConfiguration( [FromUri] LicenseConfiguration licenseConfiguration )
    {
        try
        {
            Domain.Licensing.LicenseConfiguration configuration    = licenseConfiguration.ToDomain();
            // Testing only evaluates the supplied values; nothing here saves them, so callers can
            // try a licence before committing it.
            Domain.Licensing.LicenseTestResult    result           = licenseManager.TestConfiguration( configuration );

            return Ok( LicenseTestResult.Create( result ) );
        }
        catch ( Exception error )
        {
            Log.Error( $"Failed to test licensing configuration, error: {error.ToLogMessage()}" );
            return InternalServerError( error );
        }
    }

    /// <summary>
    /// This method handles validating a licensed workflow.
    /// </summary>
    /// <param name="source">The source application against which there we are ingesting.</param>
    /// <param name="target">The target application to which we are saving the ingested data.</param>
    /// <returns>Information describing whether or not the provided configuration data can be utilized by the portal.</returns>
    [HttpGet]
    [Route( "test/workflow/{source}/{target}" )]
    public IHttpActionResult ValidateLicense( SourceApplication source, TargetApplication target )
    {
        try
        {
            LicenseTestResult result;

            // When the app setting forces it, every source and target pair reports Expired
            // without consulting the licence manager, so expiry handling can be exercised on
            // demand.
            if ( IsDevTestingLicenseExpiration() )
            {
                result = new LicenseTestResult
                {
                    Status  = LicenseStatus.Expired,
                    Message = "This is just a test to confirm license expiry works."
                };
            }
            else
            {
                // Validity here depends on the specific source and target pair, so one licence can
                // allow some workflows and refuse others.
                result = LicenseTestResult.Create( licenseManager.GetLicenseStatus( source, target ) );
            }

            return Ok( result );
        }
        catch ( Exception error )
        {
            Log.Error( $"Failed to validate license, error: {error.ToLogMessage()}" );
            return InternalServerError( error );
        }
    }

    /// <summary>
    /// Reads the setting on each call, so changing it takes effect without restarting the
    /// controller.
    /// </summary>
    private bool IsDevTestingLicenseExpiration()
    {
        // A missing setting is treated the same as an empty one.
        string devTestLicensing = ConfigurationManager.AppSettings[ "DevTestLicensing" ] ?? String.Empty;

        if ( String.IsNullOrWhiteSpace( devTestLicensing ) )
        {
            return false;
        }

        // Only text that Boolean.TryParse accepts, such as "true" in any letter case, turns the
        // test mode on; anything unparseable leaves it off.
        if ( Boolean.TryParse( devTestLicensing, out bool devTestEnabled ) )
        {
            return devTestEnabled;
        }

        return false;
    }
}
