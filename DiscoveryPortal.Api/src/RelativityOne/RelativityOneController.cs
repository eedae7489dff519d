/*
 * Serves the RelativityOne counterpart of the api/relativity endpoints under api/relativityOne,
 * delegating to RelativityOneManager and reusing the response and mapping types from the
 * Relativity API namespace. A saved configuration pairs login credentials with a staging URL, a
 * client id and a client secret, and the configuration endpoint returns all of it except the
 * password and client secret. Login checks a full configuration built from
 * RelativityOneLoginRequest and saves it only when it is valid. The folder, field, workspace and
 * query endpoints answer 500 with the exception on failure, while login and configuration answer
 * 200 and signal failure through IsValidLogin and Message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Web.Http;
using DiscoveryPortal.Api.Infrastructure;
using DiscoveryPortal.Api.Relativity;
using DiscoveryPortal.Domain.Relativity;
using DiscoveryPortal.Domain.RelativityOne;
using VELMELIA.Logging;

namespace DiscoveryPortal.Api.RelativityOne;

[RoutePrefix("api/relativityOne")]
public sealed class RelativityOneController : PortalController
{
    /// <summary>
    /// This is the controller's only dependency; every action, including the credential save and
    /// lookup, goes through it.
    /// </summary>
    private readonly RelativityOneManager relativityManager;

    public RelativityOneController(RelativityOneManager relativityManager)
    {
        this.relativityManager = relativityManager;
    }

    /// <summary>
    /// Same shape as the Relativity child-folder lookup: the route ints are cast to domain ids, and
    /// the children are mapped lazily by Select into the shared folder type.
    /// </summary>
    [HttpGet]
    [Route("workspaces/{workspaceId}/folders/{folderId}/children")]
    public IHttpActionResult GetChildFolders(int workspaceId, int folderId)
    {
        try
        {
            IEnumerable<DiscoveryPortal.Domain.Relativity.RelativityFolder> children = relativityManager.GetFolderChildren(
                (RelativityWorkspaceId)workspaceId, (RelativityFolderId)folderId);

            GetChildFoldersResponse resp = new GetChildFoldersResponse
            {
                Children = children.Select(Relativity.RelativityFolder.Create)
            };

            return Ok(resp);
        }
        catch (Exception ex)
        {
            Log.Error("Failed to retrieve root folder");
            return InternalServerError(ex);
        }
    }

    /// <summary>
    /// When no configuration is saved, config is null and every copied field stays null. Password
    /// and ClientSecret are set to null in every case, so neither secret is returned. An exception
    /// becomes a 200 with IsValidLogin false, and the finally block logs the elapsed milliseconds
    /// either way.
    /// </summary>
    [HttpGet]
    [Route("configuration")]
    public IHttpActionResult GetConfiguration()
    {
        Stopwatch sw = Stopwatch.StartNew();

        try
        {
            (RelativityLoginResult result, RelativityOneConfiguration? config) = relativityManager.CheckSavedCredentials();

            var resp = new RelativityOneGetConfigurationResponse
            {
                Login = config?.Credentials.Login,
                Url = config?.Credentials.Url,
                Password = null,
                StagingURL = config?.StagingURL,
                ClientId = config?.ClientId,
                ClientSecret = null,
                IsValidLogin = result.IsValid,
                Message = result.ErrorMessage
            };

            return Ok(resp);
        }
        catch (Exception ex)
        {
            var resp = new RelativityOneGetConfigurationResponse
            {
                IsValidLogin = false,
                Message = ex.Message
            };

            return Ok(resp);
        }
        finally
        {
            Log.Debug($"RelativityOneController.GetConfiguration() completed in {sw.ElapsedMilliseconds}ms.");
        }
    }

    /// <summary>
    /// workspaceId goes to the manager as a plain int, and the fields are projected into the shared
    /// Relativity field type.
    /// </summary>
    [HttpGet]
    [Route("workspaces/{workspaceId}/fields")]
    public IHttpActionResult GetFields(int workspaceId)
    {
        try
        {
            IEnumerable<DiscoveryPortal.Domain.Relativity.RelativityField> fields = relativityManager.GetFields(workspaceId);
            Relativity.GetFieldsResponse resp = new Relativity.GetFieldsResponse
            {
                Fields = fields.Select(Relativity.RelativityField.Create)
            };

            return Ok(resp);
        }
        catch (Exception ex)
        {
            Log.Error($"Failed to retrieve fields for workspace {workspaceId}");
            return InternalServerError(ex);
        }
    }

    /// <summary>
    /// searchUrl is bound from the query string, and the domain TotalDocumentsCount is renamed to
    /// TotalDocumentCount in the reply.
    /// </summary>
    [HttpGet]
    [Route("queryInformation")]
    public IHttpActionResult GetQueryInfo(string searchUrl)
    {
        try
        {
            RelativityQueryInformation info = relativityManager.GetQueryInformation(searchUrl);
            var resp = new Relativity.GetQueryInfoResponse
            {
                WorkspaceName = info.WorkspaceName,
                TotalDocumentCount = info.TotalDocumentsCount
            };

            return Ok(resp);
        }
        catch (Exception ex)
        {
            Log.Error("Failed to retrieve query information");
            return InternalServerError(ex);
        }
    }

    /// <summary>
    /// The root is fetched first because its Id is the parent for the children lookup. Both land in
    /// one GetFoldersResponse, and the timing log runs even when a call throws.
    /// </summary>
    [HttpGet]
    [Route("workspaces/{workspaceId}/folders/root")]
    public IHttpActionResult GetRootFolder(int workspaceId)
    {
        Stopwatch sw = Stopwatch.StartNew();

        try
        {
            DiscoveryPortal.Domain.Relativity.RelativityFolder rootFolder = relativityManager.GetRootFolder((RelativityWorkspaceId)workspaceId);
            IEnumerable<DiscoveryPortal.Domain.Relativity.RelativityFolder> children = relativityManager.GetFolderChildren(
                (RelativityWorkspaceId)workspaceId, rootFolder.Id);

            var resp = new Relativity.GetFoldersResponse
            {
                Folder = Relativity.RelativityFolder.Create(rootFolder),
                Children = children.Select(Relativity.RelativityFolder.Create)
            };

            return Ok(resp);
        }
        catch (Exception ex)
        {
            Log.Error("Failed to retrieve root folder");
            return InternalServerError(ex);
        }
        finally
        {
            Log.Debug($"RelativityOneController.GetRootFolder() completed for workspaceId {workspaceId} in {sw.ElapsedMilliseconds}ms.");
        }
    }

    [HttpGet]
    [Route("workspaces")]
    public IHttpActionResult GetWorkspaces()
    {
        try
        {
            IEnumerable<DiscoveryPortal.Domain.Relativity.RelativityWorkspace> workspaces = relativityManager.GetWorkspaces();
            var resp = new Relativity.GetWorkspacesResponse
            {
                Workspaces = workspaces.Select(Relativity.RelativityWorkspace.Create)
            };

            return Ok(resp);
        }
        catch (Exception ex)
        {
            Log.Error("Failed to retrieve workspaces");
            return InternalServerError(ex);
        }
    }

    /// <summary>
    /// The whole configuration, not just the credentials, is checked and then saved, and the save
    /// happens only when the manager reports it valid. Each ToInterface call builds a fresh object.
    /// Failures are logged and still answered with 200, IsValidLogin false and the exception
    /// message.
    /// </summary>
    [HttpPost]
    [Route("login")]
    public IHttpActionResult Login(RelativityOneLoginRequest credentials)
    {
        try
        {
            RelativityLoginResult result = relativityManager.Login(credentials.ToInterface());
            if (result.IsValid)
            {
                relativityManager.SaveCredentials(credentials.ToInterface());
            }

            return Ok(new Relativity.RelativityLoginResponse
            {
                IsValidLogin = result.IsValid,
                Message = result.ErrorMessage
            });
        }
        catch (Exception ex)
        {
            Log.Error($"Error authenticating with Relativity, err: {ex.ToLogMessage()}");

            return Ok(new Relativity.RelativityLoginResponse
            {
                IsValidLogin = false,
                Message = ex.Message
            });
        }
    }

    /// <summary>
    /// On exception only the log receives the error, and the client gets an empty 500.
    /// </summary>
    [HttpGet]
    [Route("validate-search-url")]
    public IHttpActionResult ValidateRelativitySearchUrl([FromUri] string url)
    {
        try
        {
            var response = new GetUrlValidationResponse
            {
                Valid = relativityManager.ValidateSearchUrl(url)
            };

            return Ok(response);
        }
        catch (Exception ex)
        {
            Log.Error("Failed to validate relativity search URL, error: " + ex.ToLogMessage());
            return InternalServerError();
        }
    }
}

/// <summary>
/// IsValidLogin and Message carry the outcome, and the other properties echo the saved
/// configuration, except that the controller leaves Password and ClientSecret null.
/// </summary>
public sealed class RelativityOneGetConfigurationResponse
{
    public bool IsValidLogin { get; set; }
    public string? Message { get; set; }
    public string? Login { get; set; }
    public string? Password { get; set; }
    public string? Url { get; set; }
    
    public string? StagingURL { get; set; }
    public string? ClientId { get; set; }
    public string? ClientSecret { get; set; }
}

/// <summary>
/// Login, Password and Url can be set at any time, whereas StagingURL, ClientId and ClientSecret
/// are init-only and fixed once the object is built.
/// </summary>
public class RelativityOneLoginRequest
{
    public string? Login { get; set; }
    public string? Password { get; set; }
    public string? Url { get; set; }
    public string? StagingURL { get; init; }
    public string? ClientId { get; init; }
    public string? ClientSecret { get; init; }

    /// <summary>
    /// Nests Login, Password and Url in a RelativityLoginCredentials and copies the other three
    /// values beside it, giving the shape that the manager's Login and SaveCredentials take.
    /// </summary>
    internal RelativityOneConfiguration ToInterface()
    {
        return new RelativityOneConfiguration
        {
            Credentials = new RelativityLoginCredentials
            {
                Login = Login,
                Password = Password,
                Url = Url
            },
            StagingURL = StagingURL,
            ClientId = ClientId,
            ClientSecret = ClientSecret
        };
    }

    /// <summary>
    /// Builds only the credentials part and leaves out StagingURL, ClientId and ClientSecret.
    /// </summary>
    internal RelativityLoginCredentials ToCred()
    {
        return new RelativityLoginCredentials
        {
            Login = Login,
            Password = Password,
            Url = Url
        };
    }
}
