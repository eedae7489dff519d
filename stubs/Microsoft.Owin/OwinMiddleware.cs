// Stand-in for Microsoft.Owin.OwinMiddleware (package Microsoft.Owin): one step of the pipeline,
// which handles the request or hands it on to Next.
using System.Threading.Tasks;

namespace Microsoft.Owin
{
    public abstract class OwinMiddleware
    {
        protected OwinMiddleware(OwinMiddleware next)
        {
            Next = next;
        }

        protected OwinMiddleware Next { get; set; }

        public abstract Task Invoke(IOwinContext context);
    }
}
