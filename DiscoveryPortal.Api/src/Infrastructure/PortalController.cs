using System.Net;
using System.Web.Http;

namespace DiscoveryPortal.Api.Infrastructure;

public abstract class PortalController : ApiController
{
    /// <summary>
    /// Answers with HTTP 401 and the exception's message wrapped as a PortalError.
    /// </summary>
    public IHttpActionResult PortalUnauthorizedStatus(Exception exception)
    {
        var body = PortalError.From(exception);
        return Content(HttpStatusCode.Unauthorized, body);
    }
}
