/*
 * Sends JSON over HttpWebRequest and turns responses back into objects. Every call builds its
 * request through CreateWebRequest, which applies an optional caller configurator and then the
 * fixed method, content type, timeout and cookie settings. Bodies are written and read through the
 * shared IJsonConvert instance. The typed Post overload layers response deserialization on top of
 * the untyped one.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace DiscoveryPortal.Common
{
    public static class HttpUtil
    {
        /// <summary>
        /// Shared serializer for both request bodies and response bodies; it is a JsonConvert, so
        /// it retries once with flipped case sensitivity when serialization throws.
        /// </summary>
        private static IJsonConvert jsonConvert = new JsonConvert();

        public static async Task<T> Get<T>(Uri uri, RequestConfigurator configurator = null)
        {
            // The response and its stream are both disposed once the body has been fully
            // deserialized into T.
            using (var response = await CreateWebRequest(uri, "GET", configurator).GetResponseAsync())
            using (var stream = response.GetResponseStream())
            {
                return await jsonConvert.DeserializeAsync<T>(stream, typeof(T));
            }
        }

        /// <summary>
        /// Returns an undisposed response that the caller must dispose. The result is null when the
        /// response is not an HttpWebResponse.
        /// </summary>
        public static async Task<HttpWebResponse> Get(Uri uri, RequestConfigurator configurator = null)
        {
            var response = await CreateWebRequest(uri, "GET", configurator).GetResponseAsync();
            return response as HttpWebResponse;
        }

        public static async Task<HttpWebResponse> Post<TInput>(Uri uri, TInput input, RequestConfigurator configurator = null)
        {
            var request = CreateWebRequest(uri, "POST", configurator);
            // The request stream is closed before GetResponseAsync is called, so the full JSON
            // body has been written before the request is sent.
            using (var requestStream = request.GetRequestStream())
                await jsonConvert.SerializeAsync(requestStream, input);

            var response = await request.GetResponseAsync();
            return response as HttpWebResponse;
        }

        public static async Task<T> Post<T, TInput>(Uri uri, TInput input, RequestConfigurator configurator = null)
        {
            using (var response = await Post<TInput>(uri, input, configurator))
            using (var stream = response.GetResponseStream())
            {
                return await jsonConvert.DeserializeAsync<T>(stream, typeof(T));
            }
        }

        public static string ReadResponseBodyAsText(this WebResponse request)
        {
            using (var result = request.GetResponseStream())
            using (var streamReader = new StreamReader(result, Encoding.UTF8))
                return streamReader.ReadToEnd();
        }

        public static string ToQueryString(this IDictionary<string, string> queryParameters)
        {
            // Each key and value is URL-encoded separately and the pairs are joined with "&". For
            // example, {"a b":"1&2"} gives "a+b=1%262", and an empty dictionary gives "".
            var pairs = queryParameters.Select(kvp => System.Web.HttpUtility.UrlEncode(kvp.Key) + "=" + System.Web.HttpUtility.UrlEncode(kvp.Value));
            return string.Join("&", pairs);
        }

        private static WebRequest CreateWebRequest(Uri uri, string method, RequestConfigurator requestConfigurator)
        {
            HttpWebRequest result = WebRequest.CreateHttp(uri);

            // The configurator may return a different request, or null to keep the one it was
            // given.
            result = (requestConfigurator != null ? requestConfigurator(result) : null) ?? result;

            // These settings are applied after the configurator, so they override any method,
            // content type, timeout or cookie container it set. The timeout of 200000 ms is 200
            // seconds, and each request gets a fresh, empty cookie container.
            result.Method = method;
            result.ContentType = "text/json";
            result.Timeout = 200000;
            result.CookieContainer = new CookieContainer();
            return result;
        }
    }
}
