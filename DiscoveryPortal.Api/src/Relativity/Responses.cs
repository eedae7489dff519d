/*
 * Exposes Relativity operations as HTTP endpoints under api/relativity, each delegating to the
 * injected RelativityManager and reshaping domain results into small response classes. Folders,
 * fields and workspaces are converted by the API-side Create methods through lazy Select
 * projections, so the conversion runs when the response is serialized. Five endpoints answer a 500
 * carrying the exception and URL validation a bare 500, while login and configuration always
 * answer 200 and report failure through IsValidLogin and Message. Credentials are saved only after
 * a successful login, and GetConfiguration reads back whatever was last saved.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Web.Http;
using DiscoveryPortal.Api.Infrastructure;
using DiscoveryPortal.Domain.Relativity;
using VELMELIA.Logging;

namespace DiscoveryPortal.Api.Relativity;

/// <summary>
/// Children can be assigned only inside this assembly and stays null until a controller sets it.
/// </summary>
internal sealed class GetChildFoldersResponse
{
    public IEnumerable<RelativityFolder>? Children { get; internal set; }
}

internal sealed class GetFieldsResponse
{
    public IEnumerable<RelativityField>? Fields { get; internal set; }
}

/// <summary>
/// Carries a folder together with its direct children, so the root and its first level arrive in
/// one reply; Folder, unlike Children, can also be set from outside the assembly.
/// </summary>
internal sealed class GetFoldersResponse
{
    public IEnumerable<RelativityFolder>? Children { get; internal set; }
    public RelativityFolder? Folder { get; set; }
}

public sealed class GetQueryInfoResponse
{
    public string? WorkspaceName { get; set; }
    public int TotalDocumentCount { get; set; }
}

public sealed class GetUrlValidationResponse
{
    public bool Valid { get; set; }
}
public sealed class GetWorkspacesResponse
{
    public IEnumerable<RelativityWorkspace>? Workspaces { get; internal set; }
}

[RoutePrefix("api/relativity")]
public sealed class RelativityController : PortalController
{
    /// <summary>
    /// Every action goes through this manager, including the saved-credential check and save.
    /// </summary>
    private readonly RelativityManager relativityManager;

    public RelativityController(RelativityManager relativityManager)
    {
        this.relativityManager = relativityManager;
    }
    
    /// <summary>
    /// The raw route ints are cast to the domain id types before the lookup, and the children are
    /// mapped lazily by Select when the body is written.
    /// </summary>
    [HttpGet]
    [Route("workspaces/{workspaceId}/folders/{folderId}/children")]
    public IHttpActionResult GetChildFolders(int workspaceId, int folderId)
    {
        try
        {
            IEnumerable<DiscoveryPortal.Domain.Relativity.RelativityFolder> children = relativityManager.GetFolderChildren(
                (RelativityWorkspaceId)workspaceId, (RelativityFolderId)folderId);

            var resp = new GetChildFoldersResponse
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
    /// Login and Url come from the saved credentials, or stay null when none are saved, and
    /// Password is always null so the saved password is not returned. An exception still yields 200
    /// with IsValidLogin false and its message, and the finally block logs the elapsed time on both
    /// paths.
    /// </summary>
    [HttpGet]
    [Route("configuration")]
    public IHttpActionResult GetConfiguration()
    {
        Stopwatch sw = Stopwatch.StartNew();

        try
        {
            (RelativityLoginResult result, RelativityLoginCredentials? credentials) = relativityManager.CheckSavedCredentials();

            var resp = new RelativityGetConfigurationResponse
            {
                Login = credentials?.Login,
                Url = credentials?.Url,
                Password = null,
                IsValidLogin = result.IsValid,
                Message = result.ErrorMessage
            };

            return Ok(resp);
        }
        catch (Exception ex)
        {
            var resp = new RelativityGetConfigurationResponse
            {
                IsValidLogin = false,
                Message = ex.Message
            };

            return Ok(resp);
        }
        finally
        {
            Log.Debug($"RelativityController.GetConfiguration() completed in {sw.ElapsedMilliseconds}ms.");
        }
    }

    /// <summary>
    /// Unlike the folder endpoints, workspaceId goes to the manager as a plain int with no id-type
    /// cast.
    /// </summary>
    [HttpGet]
    [Route("workspaces/{workspaceId}/fields")]
    public IHttpActionResult GetFields(int workspaceId)
    {
        try
        {
            IEnumerable<DiscoveryPortal.Domain.Relativity.RelativityField> fields = relativityManager.GetFields(workspaceId);
            var resp = new GetFieldsResponse
            {
                Fields = fields.Select(RelativityField.Create)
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
    /// searchUrl has no route placeholder, so Web API binds it from the query string; the domain
    /// TotalDocumentsCount is copied into TotalDocumentCount.
    /// </summary>
    [HttpGet]
    [Route("queryInformation")]
    public IHttpActionResult GetQueryInfo(string searchUrl)
    {
        try
        {
            RelativityQueryInformation info = relativityManager.GetQueryInformation(searchUrl);
            var resp = new GetQueryInfoResponse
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
    /// The root folder must be fetched first because its Id is the parent passed to
    /// GetFolderChildren. If either call throws, the client gets a 500, and the timing line is
    /// still logged.
    /// </summary>
    [HttpGet]
    [Route("workspaces/{workspaceId}/folders/root")]
    public IHttpActionResult GetRootFolder(int workspaceId)
    {
        Stopwatch sw = Stopwatch.StartNew();

        try
        {
            DiscoveryPortal.Domain.Relativity.RelativityFolder rootFolder = relativityManager.GetRootFolder(
                (RelativityWorkspaceId)workspaceId);
            IEnumerable<DiscoveryPortal.Domain.Relativity.RelativityFolder> children = relativityManager.GetFolderChildren(
                (RelativityWorkspaceId)workspaceId, rootFolder.Id);

            var resp = new GetFoldersResponse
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
            Log.Debug($"RelativityController.GetRootFolder() completed for workspaceId {workspaceId} in {sw.ElapsedMilliseconds}ms.");
        }
    }

    [HttpGet]
    [Route("workspaces")]
    public IHttpActionResult GetWorkspaces()
    {
        try
        {
            IEnumerable<DiscoveryPortal.Domain.Relativity.RelativityWorkspace> workspaces = relativityManager.GetWorkspaces();
            var resp = new GetWorkspacesResponse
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
    /// Credentials are saved only when the manager reports a valid login, so a failed attempt
    /// leaves the stored ones untouched. ToInterface runs separately for the check and the save,
    /// building two objects from one request. Exceptions are logged and answered with 200,
    /// IsValidLogin false and the exception message.
    /// </summary>
    [HttpPost]
    [Route("login")]
    public IHttpActionResult Login(RelativityLoginRequest credentials)
    {
        try
        {
            RelativityLoginResult result = relativityManager.Login(credentials.ToInterface());
            if (result.IsValid)
            {
                relativityManager.SaveCredentials(credentials.ToInterface());
            }

            return Ok(new RelativityLoginResponse
            {
                IsValidLogin = result.IsValid,
                Message = result.ErrorMessage
            });
        }
        catch (Exception ex)
        {
            Log.Error($"Error authenticating with Relativity, err: {ex.ToLogMessage()}");

            return Ok(new RelativityLoginResponse
            {
                IsValidLogin = false,
                Message = ex.Message
            });
        }
    }

    /// <summary>
    /// Returns the manager's true or false verdict. On exception the detail goes only to the log,
    /// and the client gets a 500 with no body.
    /// </summary>
    [HttpGet]
    [Route("validate-search-url")]
    public IHttpActionResult ValidateRelativitySearchUrl([FromUri] string url)
    {
        try
        {
            GetUrlValidationResponse response = new GetUrlValidationResponse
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
