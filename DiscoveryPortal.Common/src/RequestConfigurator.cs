using System.Net;

namespace DiscoveryPortal.Common
{
    /// <summary>
    /// Lets a caller of <see cref="HttpUtil"/> adjust a request (headers and the like) before it is
    /// sent; returning null keeps the request passed in.
    /// </summary>
    public delegate HttpWebRequest RequestConfigurator(HttpWebRequest request);
}
