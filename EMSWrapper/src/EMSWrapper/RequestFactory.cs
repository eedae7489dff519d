using System.Net;

namespace EMSWrapper
{
    /// <summary>
    /// Static factory class to create web requests to external endpoints.
    /// </summary>
    internal static class RequestFactory
    {
        #region Private fields

        static readonly ICredentials Credentials;
        static readonly IWebProxy Proxy;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes all the static fields upon first call to RequestFactory.
        /// </summary>
        static RequestFactory()
        {
            // The process's credentials are used both for the server and for the system proxy.
            Credentials = CredentialCache.DefaultCredentials;
            Proxy = WebRequest.GetSystemWebProxy();
            // Disables the "Expect: 100-continue" handshake, so POST and PUT bodies go out at once
            // instead of waiting for the server to approve the headers.
            ServicePointManager.Expect100Continue = false;
        }


        #endregion

        #region Public methods

        /// <summary>
        /// Creates a web request to an external endpoint.
        /// </summary>
        /// <param name="uri">The HTTP or HTTPS URL to request/post.</param>
        /// <returns>An HttpWebRequest object.</returns>
        public static HttpWebRequest CreateWebRequest(string uri)
        {
            WebRequest client = WebRequest.Create(uri);
			// 300 * 1000 ms gives a five-minute timeout.
			client.Timeout = 300 * 1000; // timeout in ms
			ConfigureProxy(client);
            return client as HttpWebRequest;
        }


        #endregion

        #region Private static methods

        /// <summary>
        /// Configures the proxy settings on the request.
        /// </summary>
        /// <param name="client"></param>
        private static void ConfigureProxy(WebRequest client)
        {
            client.UseDefaultCredentials = true;
            client.Proxy = Proxy;
            // This sets credentials on the shared proxy instance, so the assignment affects every
            // request using it.
            client.Proxy.Credentials = Credentials;
        }

        #endregion
    }
}
