/*
 * Exposes HTTP endpoints for Ixvaro cases, custom fields, tags, virtual folders and configuration,
 * handing each request to the injected IxvaroManager and converting between API models and domain
 * types through their Create, ToApi and ToInterface helpers. GetCase, GetConfiguration and
 * GetIxvaroStatus time themselves with a Stopwatch and write the elapsed milliseconds at debug
 * level in a finally block, so the timing is logged whether they return or throw. The tag and
 * folder actions catch exceptions, log an error and answer with a 500 result, while the other
 * actions let exceptions propagate. Connection tests for GetConfiguration, GetIxvaroStatus and
 * Test all go through the private ExecuteTest.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Web.Http;
using DiscoveryPortal.Api.Infrastructure;
using DiscoveryPortal.Ixvaro;
using DiscoveryPortal.Ixvaro.Fields;
using VELMELIA.Logging;

namespace DiscoveryPortal.Api.Ixvaro
{
    /// <summary>
    /// Routes under api/ixvaro front the legal document processing product; each action delegates to
    /// the injected IxvaroManager and maps its results onto API response models.
    /// </summary>
    [RoutePrefix("api/ixvaro")]
    public sealed class IxvaroController : PortalController
    {
        /// <summary>
        /// Set once by the constructor and shared by every action; the controller keeps no other
        /// state.
        /// </summary>
        private readonly IxvaroManager ixvaroManager;

        public IxvaroController( IxvaroManager ixvaroManager )
        {
            this.ixvaroManager = ixvaroManager;
        }

        [HttpPost]
        [Route("cases/{caseId}/fields")]
        public IHttpActionResult CreateField( Guid caseId, [FromBody] IxvaroCustomFieldDefinition customField )
        {
            // The response is built from the field the manager returns, not from the request body,
            // so the client sees whatever the manager produced.
            IxvaroCustomField result = ixvaroManager.CreateCustomField( caseId, customField.ToApi() );
            return Ok( new CreateFieldResponse() { CreatedField = IxvaroField.Create( result ) } );
        }

        [HttpGet]
        [Route( "case" )]
        public IHttpActionResult GetCase( string caseConfig )
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                // Message is null when the status carries no exception, because of the
                // null-conditional access.
                IxvaroCaseStatus caseStatus = ixvaroManager.GetCaseStatus( caseConfig );
                var response = new GetCaseResponse()
                {
                    Status = new GetCaseStatusResponse()
                             {
                                 DatabaseStatus = caseStatus.DatabaseStatus,
                                 Message = caseStatus.Exception?.Message
                             }
                };

                // Returning early means the case, fields and tags are never loaded for a database
                // that is not Ok, so in that case CaseId, Tags and Fields keep their default
                // values in the response.
                if( caseStatus.DatabaseStatus != IxvaroDatabaseStatus.Ok )
                {
                    return Ok( response );
                }

                // Fields are looked up by the IxvaroCaseId resolved from caseConfig, while tags
                // below are looked up by the caseConfig string itself.
                IxvaroCaseId id = ixvaroManager.GetIxvaroCase( caseConfig ).CaseId;
                List<IxvaroField> fields = ixvaroManager.GetFields( id )
                                                  .Select( IxvaroField.Create )
                                                  .ToList();
                List<IxvaroTag> tags = ixvaroManager.GetTags( caseConfig )
                                              .Select( IxvaroTag.Create )
                                              .ToList();

                // The with expression makes a copy of the response record that keeps Status and
                // adds the case ID, tags and fields.
                return Ok( response with
                           {
                               CaseId = id,
                               Tags = tags,
                               Fields = fields
                           } );
            }
            finally
            {
                // There is no catch here, so an exception from the manager still reaches the
                // framework after this timing line is logged.
                Log.Debug( $"IxvaroController.GetCase() completed for caseConfig '{caseConfig}' in {stopwatch.ElapsedMilliseconds}ms." );
            }
        }

        [HttpGet]
        [Route( "cases" )]
        public IHttpActionResult GetCases()
        {
            // Cases is assigned a deferred Select, so IxvaroCase.Create runs only when the response
            // is enumerated during serialization.
            var response = new GetCasesResponse()
            {
                Cases = ixvaroManager.GetIxvaroCases()
                                  .Select( IxvaroCase.Create )
            };

            return Ok( response );
        }

        [HttpGet]
        [Route( "configuration" )]
        public IHttpActionResult GetConfiguration()
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                // The domain configuration type is named in full because IxvaroConfiguration in this
                // namespace is the API model built from it.
                DiscoveryPortal.Ixvaro.IxvaroConfiguration configuration = ixvaroManager.GetConfiguration();
                // The configuration is tested on every read, so the response reports both the
                // settings and whether they currently pass the manager's connection test.
                IxvaroTestConnectionResponse testResult = ExecuteTest( IxvaroConfiguration.Create( configuration ) );

                var response = new GetIxvaroConfigurationResponse()
                               {
                                   Configuration = IxvaroConfiguration.Create( configuration ),
                                   TestResult = testResult
                               };

                return Ok( response );
            }
            finally
            {
                Log.Debug( $"IxvaroController.GetConfiguration() completed in {stopwatch.ElapsedMilliseconds}ms." );
            }
        }

        [HttpGet]
        [Route( "status" )]
        public IHttpActionResult GetIxvaroStatus()
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                DiscoveryPortal.Ixvaro.IxvaroConfiguration configuration = ixvaroManager.GetConfiguration();
                IxvaroInstallationStatus installationStatus = ixvaroManager.GetInstallationStatus();

                // IsConfigured ends up true only when a configuration exists and its test passes;
                // for example, a present configuration whose test fails gives false, and a null
                // configuration skips the test and gives false directly.
                bool isConfigured = configuration != null;
                if( isConfigured )
                {
                    IxvaroTestConnectionResponse testResult = ExecuteTest( IxvaroConfiguration.Create( configuration ) );
                    isConfigured &= testResult.IsValid;
                }

                var response = new IxvaroApplicationStatusResponse()
                               {
                                   IsConfigured = isConfigured,
                                   IsInstalled = installationStatus.IsInstalled,
                                   CanUseIxvaro = installationStatus.CanUseIxvaro,
                                   CurrentVersion = GetVersion( installationStatus.CurrentVersion ),
                                   SupportedVersions = installationStatus.SupportedVersions.Select( GetVersion ).ToList(),
                                   HasLocalConfiguration = false
                               };

                return Ok( response );
            }
            finally
            {
                Log.Debug( $"IxvaroController.GetIxvaroStatus() completed in {stopwatch.ElapsedMilliseconds}ms." );
            }
        }

        [HttpGet]
        [Route("cases/{caseId}/native")]
        public IHttpActionResult GetNativeFilesRoot( Guid caseId )
        {
            return Ok();
        }

        [HttpGet]
        [Route("cases/{caseId}/tags")]
        public IHttpActionResult GetTags( Guid caseId )
        {
            try
            {
                // ToList forces the tags to be fetched and mapped inside the try block, so any
                // failure there is caught, logged and answered with a 500 result.
                var response = new GetTagsResponse()
                               {
                                   Tags = ixvaroManager.GetTags( caseId )
                                                    .Select( IxvaroTag.Create )
                                                    .ToList()
                               };

                return Ok( response );
            }
            catch( Exception exception )
            {
                // The log line includes the exception text, and the same exception is handed to
                // InternalServerError.
                Log.Error( $"Failed to retrieve tags for IXVARO case with case ID: {caseId}. Exception: {exception.ToLogMessage()}" );
                return InternalServerError( exception );
            }
        }

        [HttpGet]
        [Route( "cases/{caseId}/folders/{parentFolderId}/children" )]
        public IHttpActionResult GetVirtualChildFolders( Guid caseId, Guid parentFolderId )
        {
            try
            {
                IEnumerable<DiscoveryPortal.Ixvaro.IxvaroVirtualFolder> children = ixvaroManager.GetVirtualFolderChildren( caseId, parentFolderId );

                // Children is left as a deferred Select, so IxvaroVirtualFolder.Create runs when
                // the response is serialized, outside this try/catch.
                var response = new GetChildFoldersResponse()
                               {
                                   Children = children.Select( IxvaroVirtualFolder.Create )
                               };

                return Ok( response );
            }
            catch( Exception exception )
            {
                Log.Error( $"Failed to retrieve virtual child folders for IXVARO case with case ID: {caseId} and parent folder: {parentFolderId}." );
                return InternalServerError( exception );
            }
        }

        [HttpGet]
        [Route( "cases/{caseId}/folders/root" )]
        public IHttpActionResult GetVirtualRootFolder( Guid caseId )
        {
            try
            {
                DiscoveryPortal.Ixvaro.IxvaroVirtualFolder result = ixvaroManager.GetVirtualRootFolder( caseId );
                // Children are requested only when the root reports HasChildren; otherwise an
                // empty list is used, so Children is an empty sequence and never null.
                IEnumerable<DiscoveryPortal.Ixvaro.IxvaroVirtualFolder> children = result.HasChildren
                                                             ? ixvaroManager.GetVirtualFolderChildren( caseId, result.Id )
                                                             : new List<DiscoveryPortal.Ixvaro.IxvaroVirtualFolder>();

                var response = new GetFoldersResponse()
                               {
                                   Folder = IxvaroVirtualFolder.Create( result ),
                                   Children = children.Select( IxvaroVirtualFolder.Create )
                               };

                return Ok( response );
            }
            catch( Exception exception )
            {
                Log.Error( $"Failed to retrieve virtual root folder for IXVARO case with case ID: {caseId}." );
                return InternalServerError( exception );
            }
        }

        [HttpPut]
        [Route("configuration")]
        public IHttpActionResult SetConfiguration( [FromBody] IxvaroConfiguration ixvaroConfiguration )
        {
            // ToInterface converts the API model to the domain configuration, and it is saved
            // without ExecuteTest being run on it first.
            ixvaroManager.SaveConfiguration( ixvaroConfiguration.ToInterface() );

            return Ok();
        }

        [HttpGet]
        [Route( "configuration/test" )]
        public IHttpActionResult Test( [FromUri] IxvaroConfiguration configuration )
        {
            // The configuration is bound from the query string and tested without being saved, so
            // clients can check settings before calling SetConfiguration.
            IxvaroTestConnectionResponse result = ExecuteTest( configuration );
            return Ok( result );
        }

        [HttpPut]
        [Route("cases/{caseId}/fields")]
        public IHttpActionResult Update( Guid caseId, [FromBody] IxvaroCustomFieldDefinition customField )
        {
            // The manager receives the converted definition, and the response has no body.
            ixvaroManager.UpdateCustomField( caseId, customField.ToApi() );
            return Ok();
        }

        /// <summary>
        /// Converts the API configuration to the domain form, asks the manager to test it, and maps
        /// IsValidConfiguration and any exception message onto the response model.
        /// </summary>
        private IxvaroTestConnectionResponse ExecuteTest( IxvaroConfiguration configuration )
        {
            // A null configuration yields an invalid result with a fixed message, and the manager
            // is not called.
            if( configuration is null )
            {
                return new IxvaroTestConnectionResponse() { IsValid = false, ErrorMessage = "No configuration provided" };
            }

            IxvaroTestResult result = ixvaroManager.Test( configuration.ToInterface() );
            return new IxvaroTestConnectionResponse()
                   {
                       IsValid = result.IsValidConfiguration,
                       ErrorMessage = result.Exception?.Message
                   };
        }

        private string GetVersion( IxvaroVersion version )
        {
            // For example, a version with Major 5 and Minor 2 gives "5.2", and a null version
            // gives an empty string.
            return version is null ? "" : $"{version.Major}.{version.Minor}";
        }
    }
}
