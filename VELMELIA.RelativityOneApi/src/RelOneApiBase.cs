using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Relativity.Services.ServiceProxy;
using VELMELIA.RelativityApi.Common;
using VELMELIA.RelativityOneApi.Import;

namespace VELMELIA.RelativityOneApi
{
    /// <summary>
    /// Signs in with the OAuth credentials (password grant) and builds the service factory and the
    /// REST calls of the import service on the bearer token.
    /// </summary>
    public abstract class RelOneApiBase
    {
        /// <summary>
        /// One HttpClient is shared by all instances, so connections are reused rather than opened
        /// for each call.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient();
        private string _token;
        private ServiceFactory _serviceFactory;

        protected RelOneApiBase(RelOneAuthInfo authInfo)
        {
            AuthInfo = authInfo;
        }

        public RelOneAuthInfo AuthInfo { get; }

        /// <summary>
        /// Built on first use with the token current at that moment; the factory then keeps that
        /// token for the life of the instance.
        /// </summary>
        protected ServiceFactory ServiceFactory => _serviceFactory ??= new ServiceFactory(new ServiceFactorySettings(new Uri(AuthInfo.RestApiUri), new BearerTokenCredentials(Token())));

        /// <summary>
        /// The token is asked for once per instance; a refused sign-in throws RelativityApiException
        /// with the identity server's answer.
        /// </summary>
        protected string Token()
        {
            // A cached token is returned as it is for the life of the instance, without another
            // sign-in.
            if (_token != null)
            {
                return _token;
            }

            var credentials = AuthInfo?.OAuthCredentials ?? throw new RelativityApiException("RelativityOne credentials are not set");
            var form = new Dictionary<string, string>
            {
                ["grant_type"] = "password",
                ["client_id"] = credentials.ClientId,
                ["client_secret"] = credentials.ClientSecret,
                ["username"] = credentials.Username,
                ["password"] = credentials.Password,
                ["scope"] = "SystemUserInfo"
            };
            // Blocks on the async call, so Token can also serve the synchronous ServiceFactory
            // property.
            using var response = Http.PostAsync(AuthInfo.TokenUri, new FormUrlEncodedContent(form)).GetAwaiter().GetResult();
            var text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            if (!response.IsSuccessStatusCode)
            {
                throw new RelativityApiException($"RelativityOne sign-in was refused: {(int)response.StatusCode} {text}");
            }

            // An answer with no access_token gives null, so nothing is cached and the next call
            // signs in again.
            return _token = JObject.Parse(text).Value<string>("access_token");
        }

        /// <summary>
        /// One call of the import service REST API; the answer is read as T.
        /// </summary>
        protected async Task<T> ImportServiceAsync<T>(HttpMethod method, string route, object body = null)
        {
            using var request = new HttpRequestMessage(method, AuthInfo.RestApiUri + "/import-service/v1/" + route);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token());
            // The Relativity REST API requires this header to be present; "-" serves as its value.
            request.Headers.Add("X-CSRF-Header", "-");
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }

            using var response = await Http.SendAsync(request).ConfigureAwait(false);
            var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                throw new RelativityApiException($"Import service call {route} failed: {(int)response.StatusCode} {text}");
            }

            // Newtonsoft gives default(T) for an empty answer body.
            return JsonConvert.DeserializeObject<T>(text);
        }
    }
}
