/*
 * Exposes admin HTTP endpoints under api/admin: reading and accepting the EULA, which both go
 * through the injected AdminManager, a ping that answers "pong", and a version lookup. The EULA
 * and version actions catch any exception, log it with Log.Error and ToLogMessage, and return a
 * 500 instead of letting it escape; ping has no such handling.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Web.Http;

using DiscoveryPortal.Api.Infrastructure;
using DiscoveryPortal.Domain.Admin;

using VELMELIA.Logging;

namespace DiscoveryPortal.Api.Admin;

[RoutePrefix("api/admin")]
public sealed class AdminController : PortalController
{
  public record PingResponse
  {
    public string Response { get; init; }
  }

  private readonly AdminManager adminManager;

  public AdminController(AdminManager adminManager)
  {
    this.adminManager = adminManager;
  }

  [Route("eula")]
  [HttpGet]
  public IHttpActionResult GetEulaState()
  {
    try
    {
      var eulaState = adminManager.GetEulaState();

      return Ok(new GetEulaResponse { IsAccepted = eulaState.IsAccepted });
    }
    catch (Exception e)
    {
      Log.Error($"Failed to determine EULA status, error: {e.ToLogMessage()}");

      return InternalServerError();
    }
  }

  [Route("eula/accept")]
  [HttpPost]
  public IHttpActionResult AcceptEulaState()
  {
    try
    {
      adminManager.AcceptEula();

      return Ok();
    }
    catch (Exception e)
    {
      Log.Error($"Failed to accept EULA, error: {e.ToLogMessage()}");

      return InternalServerError();
    }
  }

  [Route("ping")]
  [HttpGet]
  public PingResponse Ping()
  {
    return new PingResponse { Response = "pong" };
  }

  [Route("version")]
  [HttpGet]
  public IHttpActionResult Version()
  {
    try
    {
      // Reads the version strings from the file the executing assembly was loaded from, so the
      // response describes this API assembly.
      var info = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

      return Ok(new VersionResponse { Version = info.ProductVersion, FileVersion = info.FileVersion });
    }
    catch (Exception e)
    {
      Log.Error($"Failed to get version, error: {e.ToLogMessage()}");

      return InternalServerError();
    }
  }
}
