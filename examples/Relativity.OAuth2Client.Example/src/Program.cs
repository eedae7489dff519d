using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Relativity.OAuth2Client.Exceptions;
using Relativity.OAuth2Client.Interfaces;
using Relativity.OAuth2Client.TokenProviders.ProviderFactories;

namespace RelativityOAuth2Client.Example
{
	/// <summary>
	/// A caller of the OAuth2 client: gets a client-credentials token, reuses it, waits for it to
	/// be renewed, calls a protected endpoint through the delegating handler, and tries wrong
	/// credentials.
	/// usage: RelativityOAuth2Client.Example tokenUrl clientId clientSecret resourceUrl
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length != 4)
			{
				Console.Error.WriteLine("usage: RelativityOAuth2Client.Example <tokenUrl> <clientId> <clientSecret> <resourceUrl>");
				return 2;
			}

			// GetResult blocks Main and rethrows the task's exception itself rather than an
			// AggregateException.
			return RunAsync(args[0], args[1], args[2], args[3], Console.Out).GetAwaiter().GetResult();
		}

		public static async Task<int> RunAsync(string tokenUrl, string clientId, string clientSecret, string resourceUrl, TextWriter output)
		{
			using (var factory = new ClientTokenProviderFactory(new Uri(tokenUrl), clientId, clientSecret))
			{
				// Handlers are attached before GetTokenProvider so that TokenProviderCreated is
				// seen.
				Watch(factory.Events, output);
				var provider = factory.GetTokenProvider("example-service", new[] { "read", "write" });

				string first;
				try
				{
					first = await provider.GetAccessTokenAsync();
				}
				catch (CredentialsException e)
				{
					output.WriteLine("credentials refused: " + e.GetType().Name + ": " + e.Message);
					return 1;
				}

				// A second request on the same provider; the printed comparison tells whether the
				// first token came back again.
				var second = await provider.GetAccessTokenAsync();
				output.WriteLine("token: " + Short(first) + ", reused from the cache: " + (first == second));
				// Asks again for the same service name with fewer scopes and prints whether the
				// same instance is returned.
				output.WriteLine("same provider for the service: " + ReferenceEquals(provider, factory.GetTokenProvider("example-service", new[] { "read" })));

				// Renewal is waited for only when the token expires within 15 s, e.g. when the
				// token endpoint issues tokens for 10 s; the wait ends 200 ms after Expiration.
				var wait = provider.Expiration.Value - DateTime.UtcNow;
				if (wait < TimeSpan.FromSeconds(15))
				{
					await Task.Delay(wait + TimeSpan.FromMilliseconds(200));
					var renewed = await provider.GetAccessTokenAsync();
					output.WriteLine("renewed before the server's expiry: " + Short(renewed) + ", new token: " + (renewed != first));
				}

				// HttpClient disposes the handler it is given when the client itself is disposed.
				using (var client = new HttpClient(provider.GetDelegatingHandler()))
				{
					var response = await client.GetAsync(resourceUrl);
					output.WriteLine("GET with bearer header: " + (int)response.StatusCode + " " + await response.Content.ReadAsStringAsync());
				}
			}

			// Same endpoint and client id with an altered secret, so the token request is refused;
			// events are watched again because this is a new factory.
			using (var wrong = new ClientTokenProviderFactory(new Uri(tokenUrl), clientId, clientSecret + "-wrong"))
			{
				Watch(wrong.Events, output);
				var provider = wrong.GetTokenProvider("example-service", new[] { "read" });
				try
				{
					await provider.GetAccessTokenAsync();
					output.WriteLine("wrong credentials: token issued (unexpected)");
				}
				catch (CredentialsException e)
				{
					output.WriteLine("wrong credentials: " + e.GetType().Name + ": " + e.Message);
				}

				// The GET still runs after the refusal; its outcome is printed by status code and
				// reason rather than caught.
				using (var client = new HttpClient(provider.GetDelegatingHandler()))
				{
					var response = await client.GetAsync(resourceUrl);
					output.WriteLine("GET with wrong credentials: " + (int)response.StatusCode + " " + response.ReasonPhrase);
				}
			}

			return 0;
		}

		private static void Watch(IOAuth2ClientEvents events, TextWriter output)
		{
			events.TokenProviderCreated += (s, e) => output.WriteLine("event TokenProviderCreated: " + e.Message);
			events.TokenRequested += (s, e) => output.WriteLine("event TokenRequested");
			events.TokenRetrieved += (s, e) => output.WriteLine("event TokenRetrieved: expires in " + e.Response.ExpiresIn + " s");
			events.TokenRetrievalFailed += (s, e) => output.WriteLine("event TokenRetrievalFailed: " + (int)e.Response.HttpStatusCode + " " + e.Response.Error);
			events.Error += (s, e) => output.WriteLine("event Error: " + e.Message + " (" + e.Exception.GetType().Name + ")");
		}

		private static string Short(string token)
		{
			// Shows at most the first 8 characters: "abcdef1234" prints "abcdef12...", and a
			// shorter token prints whole followed by "...".
			return token == null ? "(none)" : token.Substring(0, Math.Min(8, token.Length)) + "...";
		}
	}
}
