/*
 * Logs users in against the configured authentication URL in two ways. LoginInternalAsync sends a
 * GET whose query carries the username, a SHA-256 hash of the password and the executing
 * assembly's version, and returns the uploader user data. LoginEsia POSTs form fields with method
 * "esia" and parses the JSON reply into credentials. Both paths throw
 * ReviewAuthenticationException with the given username when the reply shows a failed login.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain.Review;
using DiscoveryPortal.DalveVan.Util;
using valmeNix.Client.Uploader;

namespace DiscoveryPortal.DalveVan.Authentication;

public sealed class AuthenticationManager
{
    private readonly ReviewSettings settings;

    /// <summary>
    /// Shared by all instances; only PostHTTPRequestAsync uses it, while the GET login goes through
    /// HttpUtil.
    /// </summary>
    private static readonly HttpClient client = new HttpClient();

    public string AuthenticationUrl => settings.AuthenticationUrl;

    internal AuthenticationManager(ReviewSettings settings)
    {
        this.settings = settings;
    }

    internal async Task<clsClientUploaderUserData> LoginInternalAsync(string username, string password)
    {
        var host = settings.AuthenticationUrl;

        var parameters = new Dictionary<string, string>
                         {
                             {"method", "auth"},
                             {"username", username},
                             {"password", HashHelper.GetHash(password, HashHelper.HashType.SHA256).Replace("-", "")},
                             {"version", Assembly.GetExecutingAssembly().GetName().Version.ToString()}
                         };

        // Setting Query replaces any query already present in AuthenticationUrl, while the host
        // and path are kept.
        var uriBuilder = new UriBuilder(host)
                         {
                             Query = HttpUtil.ToQueryString(parameters)
                         };

        var authResponse = await HttpUtil.Get<clsClientUploaderUserData>(uriBuilder.Uri, null);

        // A login counts as successful only when the deserialized flag is set.
        if (!authResponse.bValidLogin)
        {
            throw new ReviewAuthenticationException(username);
        }

        return authResponse;
    }

    /// <summary>
    /// Posts an HTTP request and returns the response content as a string.
    /// </summary>

    private async Task<string> PostHTTPRequestAsync(string url, Dictionary<string, string> data)
    {
        using HttpContent formContent = new FormUrlEncodedContent(data);
        using var response = await client.PostAsync(url, formContent).ConfigureAwait(false);
        // Throws HttpRequestException on a non-success status, so an error body is never returned
        // for deserialization.
        response.EnsureSuccessStatusCode();

        return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
    }

    public async Task<ReviewCredentials> LoginEsia(string username, string domain, string sid, string token)
    {
        var url = settings.AuthenticationUrl;

        var parameters = new Dictionary<string, string>
        {
            {"method", "esia"},
            {"username", username},
            {"domain", domain.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ? domain.Substring("https://".Length) : domain},
            {"sid", sid},
            {"token", token}
        };

        var jsonResponse = await PostHTTPRequestAsync(url, parameters);
        var authResponse = ((IJsonConvert)new JsonConvert()).Deserialize<ReviewCredentials>(jsonResponse);

        // Both the user name and the access token must be non-blank for the credentials to be
        // accepted.
        if (string.IsNullOrWhiteSpace(authResponse.Username) || string.IsNullOrWhiteSpace(authResponse.AccessToken))
        {
            throw new ReviewAuthenticationException(username);
        }
        return authResponse;
    }
}
