using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Relativity.OAuth2Client;
using Relativity.OAuth2Client.Exceptions;
using Relativity.OAuth2Client.TokenProviders.ProviderFactories;
using StandInServices;
using Xunit;

namespace RelativityOAuth2Client.Tests
{
	public class OAuth2ClientTests
	{
		private const string ClientId = "test-client";
		private const string Secret = "test-secret";

		/// <summary>
		/// Port 0 lets the service pick a free port. expiresIn is the token lifetime it reports, in
		/// seconds.
		/// </summary>
		private static TokenService StartTokenService(int expiresIn)
		{
			var service = new TokenService(0, ClientId, Secret, expiresIn);
			service.Start();
			return service;
		}

		[Fact]
		public async Task Example_gets_reuses_and_renews_a_token_calls_with_bearer_and_fails_on_wrong_credentials()
		{
			// A six-second lifetime lets the example see its cached token expire and a new one
			// issued during the run. That makes two tokens in all.
			using (var service = StartTokenService(6))
			{
				var output = new StringWriter();

				var code = await Example.Program.RunAsync(service.TokenAddress, ClientId, Secret, service.ResourceAddress, output);

				var text = output.ToString();
				Assert.Equal(0, code);
				Assert.Contains("reused from the cache: True", text);
				Assert.Contains("same provider for the service: True", text);
				Assert.Contains("new token: True", text);
				Assert.Contains("GET with bearer header: 200 hello test-client", text);
				// The failed token request is reported with its HTTP status, and the cause is
				// raised again as a CredentialsException.
				Assert.Contains("event TokenRetrievalFailed: 401", text);
				Assert.Contains("wrong credentials: CredentialsException", text);
				Assert.Contains("event Error: An unexpected error occurred while retrieving a token. (CredentialsException)", text);
				// Through the delegating handler, the same failure becomes a 500 response instead
				// of an exception.
				Assert.Contains("GET with wrong credentials: 500", text);
				Assert.Equal(2, service.TokensIssued);
			}
		}

		[Fact]
		public async Task Token_request_carries_scopes_and_request_properties()
		{
			using (var service = StartTokenService(3600))
			using (var factory = new ClientTokenProviderFactory(new Uri(service.TokenAddress), ClientId, Secret))
			{
				// The scopes go out joined by a space. The service name, the environment and the
				// user context's token go out as form fields.
				var provider = factory.GetTokenProvider("svc", new[] { "a", "b" }, "prod", new UserContext("user-token"));

				var token = await provider.GetAccessTokenAsync();

				Assert.NotNull(token);
				Assert.Equal("a b", service.LastTokenRequest["scope"]);
				Assert.Equal("svc", service.LastTokenRequest["service"]);
				Assert.Equal("prod", service.LastTokenRequest["environment"]);
				Assert.Equal("user-token", service.LastTokenRequest["access_token"]);
				// With a user context the request carries the user's access token and no
				// client_secret field.
				Assert.Null(service.LastTokenRequest["client_secret"]);
			}
		}

		[Fact]
		public async Task Failures_map_to_the_exception_of_their_cause()
		{
			// An empty secret is refused in the constructor, so the port 1 address is never
			// contacted.
			Assert.Throws<CredentialsException>(() => new ClientTokenProviderFactory(new Uri("http://127.0.0.1:1/connect/token"), ClientId, ""));

			// The metrics service here only serves to answer the token request with a chosen
			// failure status. The status is kept on the exception.
			using (var failing = new MetricsService(0, "{}"))
			{
				failing.Start();
				failing.FailNext(HttpStatusCode.InternalServerError);
				using (var factory = new ClientTokenProviderFactory(new Uri(failing.BaseAddress + "connect/token"), ClientId, Secret))
				{
					var error = await Assert.ThrowsAsync<IdentityProviderConnectionException>(() => factory.GetTokenProvider("svc", new[] { "a" }).GetAccessTokenAsync());
					Assert.Equal(HttpStatusCode.InternalServerError, error.HttpStatusCode);
				}
			}

			// Nothing listens on the free port, so the connection is refused. The socket failure
			// stays reachable as the inner exception.
			var closedPort = LocalListener.FreePort();
			using (var factory = new ClientTokenProviderFactory(new Uri("http://127.0.0.1:" + closedPort + "/connect/token"), ClientId, Secret))
			{
				var error = await Assert.ThrowsAsync<IdentityProviderConnectionException>(() => factory.GetTokenProvider("svc", new[] { "a" }).GetAccessTokenAsync());
				Assert.NotNull(error.InnerException);
			}
		}

		[Fact]
		public async Task Handler_keeps_a_callers_header_and_retries_once_with_a_token_after_401()
		{
			// The caller's own stale header is sent first. Only after the resource answers 401
			// does the handler fetch a token and retry once, so exactly one token is issued.
			using (var service = StartTokenService(3600))
			using (var factory = new ClientTokenProviderFactory(new Uri(service.TokenAddress), ClientId, Secret))
			using (var client = new HttpClient(factory.GetTokenProvider("svc", new[] { "a" }).GetDelegatingHandler()))
			{
				var request = new HttpRequestMessage(HttpMethod.Get, service.ResourceAddress);
				request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", "stale");

				var response = await client.SendAsync(request);

				Assert.Equal(HttpStatusCode.OK, response.StatusCode);
				Assert.Equal(1, service.TokensIssued);
			}
		}

		/// <summary>
		/// Never answers. It completes only by cancellation, so the return is never reached.
		/// </summary>
		private class HangingHandler : HttpMessageHandler
		{
			protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
			{
				await Task.Delay(Timeout.Infinite, cancellationToken);
				return null;
			}
		}

		[Fact]
		public async Task Handler_passes_on_a_cancelled_request_and_answers_500_to_a_token_request_timeout()
		{
			using (var service = StartTokenService(3600))
			using (var factory = new ClientTokenProviderFactory(new Uri(service.TokenAddress), ClientId, Secret))
			using (var client = new HttpClient(factory.GetTokenProvider("svc", new[] { "a" }).GetDelegatingHandler(new HangingHandler())))
			using (var cancel = new CancellationTokenSource(300))
			{
				// A caller's cancellation passes through as OperationCanceledException rather than
				// being turned into a response.
				await Assert.ThrowsAnyAsync<OperationCanceledException>(() => client.GetAsync(service.ResourceAddress, cancel.Token));
			}

			// The listener accepts connections but never replies, so the token request runs into
			// the 300 ms timeout.
			var silent = new TcpListener(IPAddress.Loopback, 0);
			silent.Start();
			try
			{
				var configuration = new OAuth2ClientConfiguration(ClientId, Secret) { TimeOut = TimeSpan.FromMilliseconds(300) };
				var tokenUrl = new Uri("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/connect/token");
				using (var factory = new ClientTokenProviderFactory(tokenUrl, configuration))
				using (var client = new HttpClient(factory.GetTokenProvider("svc", new[] { "a" }).GetDelegatingHandler(new HangingHandler())))
				{
					// The resource at port 1 is never called, because the timed-out token request
					// makes the handler answer 500 itself.
					var response = await client.GetAsync("http://127.0.0.1:1/api/hello");

					Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
				}
			}
			finally
			{
				silent.Stop();
			}
		}
	}
}
