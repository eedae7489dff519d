// Stand-in for the identity server: POST /connect/token issues client-credentials tokens with an
// expiry, only for the client id and secret it was started with (HTTP Basic or form fields), and
// GET /api/hello answers 200 only to a bearer token it issued that has not expired.
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json.Linq;

namespace StandInServices
{
	public class TokenService : LocalListener
	{
		private readonly string _clientId;
		private readonly string _clientSecret;
		/// <summary>
		/// Tokens are never removed; an expired one stays and is refused by its time.
		/// </summary>
		private readonly ConcurrentDictionary<string, DateTime> _issued = new ConcurrentDictionary<string, DateTime>();
		/// <summary>
		/// Incremented with Interlocked because requests are served concurrently.
		/// </summary>
		private int _tokensIssued;

		public TokenService(int port, string clientId, string clientSecret, int expiresInSeconds) : base(port)
		{
			_clientId = clientId;
			_clientSecret = clientSecret;
			ExpiresInSeconds = expiresInSeconds;
		}

		/// <summary>
		/// A change applies only to tokens issued afterwards.
		/// </summary>
		public int ExpiresInSeconds { get; set; }

		public string TokenAddress => BaseAddress + "connect/token";

		public string ResourceAddress => BaseAddress + "api/hello";

		public int TokensIssued => _tokensIssued;

		/// <summary>Form fields of the last token request.</summary>
		public NameValueCollection LastTokenRequest { get; private set; }

		protected override void Handle(HttpListenerRequest request, string body, HttpListenerResponse response)
		{
			var path = request.Url.AbsolutePath;
			// The path must match exactly, including case; /api/hello below accepts any HTTP
			// method.
			if (request.HttpMethod == "POST" && path == "/connect/token")
			{
				IssueToken(request, body, response);
			}
			else if (path == "/api/hello")
			{
				Hello(request, response);
			}
			else
			{
				Answer(response, HttpStatusCode.NotFound, "text/plain", "not found");
			}
		}

		private void IssueToken(HttpListenerRequest request, string body, HttpListenerResponse response)
		{
			var form = HttpUtility.ParseQueryString(body);
			// Recorded before any check, so refused requests are recorded too.
			LastTokenRequest = form;
			string id = form["client_id"];
			string secret = form["client_secret"];
			var header = request.Headers["Authorization"];
			// A Basic header with a colon overrides the client_id and client_secret form fields.
			if (header != null && header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
			{
				// Invalid Base64 throws here, and LocalListener then answers 500.
				var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
				var colon = pair.IndexOf(':');
				// Split at the first colon, so the secret may itself contain colons.
				if (colon >= 0)
				{
					// Both parts are form-decoded with '+' as a space: "a+b" becomes "a b" and
					// "%3A" a colon.
					id = Uri.UnescapeDataString(pair.Substring(0, colon).Replace('+', ' '));
					secret = Uri.UnescapeDataString(pair.Substring(colon + 1).Replace('+', ' '));
				}
			}

			// The grant type is checked first, so a wrong grant type gets 400 even when the
			// credentials are wrong.
			if (form["grant_type"] != "client_credentials")
			{
				Say("token: refused grant type " + form["grant_type"]);
				Answer(response, HttpStatusCode.BadRequest, "application/json", "{\"error\":\"unsupported_grant_type\"}");
				return;
			}

			if (id != _clientId || secret != _clientSecret)
			{
				Say("token: refused client " + id);
				Answer(response, HttpStatusCode.Unauthorized, "application/json", "{\"error\":\"invalid_client\"}");
				return;
			}

			var token = Guid.NewGuid().ToString("N");
			// With ExpiresInSeconds 10, Hello refuses the token from 10 s after it is issued.
			_issued[token] = DateTime.UtcNow.AddSeconds(ExpiresInSeconds);
			Interlocked.Increment(ref _tokensIssued);
			Say($"token: issued to {id} for scope '{form["scope"]}', expires in {ExpiresInSeconds} s");
			var json = new JObject
			{
				["access_token"] = token,
				["token_type"] = "Bearer",
				["expires_in"] = ExpiresInSeconds,
				["scope"] = form["scope"]
			};
			Answer(response, HttpStatusCode.OK, "application/json", json.ToString());
		}

		private void Hello(HttpListenerRequest request, HttpListenerResponse response)
		{
			var header = request.Headers["Authorization"] ?? string.Empty;
			var token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : null;
			// Valid only while the expiry is strictly later than now.
			if (token != null && _issued.TryGetValue(token, out var expires) && expires > DateTime.UtcNow)
			{
				Say("api: 200 for a valid bearer token");
				Answer(response, HttpStatusCode.OK, "text/plain", "hello " + _clientId);
				return;
			}

			Say("api: 401");
			Answer(response, HttpStatusCode.Unauthorized, "text/plain", "unauthorized");
		}
	}
}
