/*
 * Action filter that writes a trace log entry before each controller action runs, recording the
 * request URI, the HTTP method and the body text. If the body cannot be read, the entry still gets
 * written, with an empty body.
 */
using VELMELIA.Logging;
using System;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace DiscoveryPortal.Api.Infrastructure
{
    internal sealed class ControllerLogAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext context)
        {
			Log.Trace($"Executing {context.Request.RequestUri}, method: {context.Request.Method}, body:{GetContent(context)}");
        }

        private string GetContent(HttpActionContext context)
        {
            try 
            {
                // Blocks on the async read because OnActionExecuting is synchronous. Any failure
                // is caught below, so logging never stops the action from running.
                return context.Request.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
			catch (Exception ex)
            {
				Log.Trace($"Failed to get body content, error {ex.ToLogMessage()}");
                return "";
            }
        }
    }
}
