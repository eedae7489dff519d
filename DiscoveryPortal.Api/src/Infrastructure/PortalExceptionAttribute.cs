/*
 * Web API exception filter that logs every failed action with its request URI and exception, then
 * always replaces the response with a 500 and a JSON PortalError. Only a KnownPortalException has
 * its own message sent back. Any other exception gets a generic message, so its details reach only
 * the log.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Web.Http.Filters;
using VELMELIA.Logging;

namespace DiscoveryPortal.Api.Infrastructure;

internal class PortalExceptionAttribute : ExceptionFilterAttribute
{
    public override void OnException(HttpActionExecutedContext context)
    {
        Log.Error($"Error executing action '{context.Request.RequestUri}', error: ${context.Exception}");

        // The `is` test also matches subclasses of KnownPortalException.
        if (context.Exception is KnownPortalException)
        {
            context.Response = new HttpResponseMessage
            {
                StatusCode = HttpStatusCode.InternalServerError,
                Content = JsonContent.Create(PortalError.From(context.Exception))
            };
            // Returning here keeps the generic response below from overwriting the specific one.
            return;
        }

        context.Response = new HttpResponseMessage
        {
            StatusCode = HttpStatusCode.InternalServerError,
            Content = JsonContent.Create(PortalError.From("Unexpected error occurred, please see log for more information."))
        };
    }
}
