// Stand-in for the telemetry metrics services: every POST /{service}/{method} is kept with its
// JSON body and Authorization header; GetClientConfigurationAsync and GetAPMConfigurationAsync
// answer with the configuration the service was started with. FailNext makes the next calls
// answer with a given status instead.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace StandInServices
{
	public class MetricsService : LocalListener
	{
		private readonly ConcurrentQueue<ReceivedCall> _received = new ConcurrentQueue<ReceivedCall>();
		private readonly ConcurrentQueue<HttpStatusCode> _failures = new ConcurrentQueue<HttpStatusCode>();

		public MetricsService(int port, string clientConfigurationJson, string apmConfigurationJson = "{}") : base(port)
		{
			ClientConfigurationJson = clientConfigurationJson;
			APMConfigurationJson = apmConfigurationJson;
		}

		/// <summary>
		/// Settable while running; the next configuration call answers with the new value.
		/// </summary>
		public string ClientConfigurationJson { get; set; }

		public string APMConfigurationJson { get; set; }

		/// <summary>
		/// A copy taken now, so later calls do not change a list already read.
		/// </summary>
		public IReadOnlyList<ReceivedCall> Received => _received.ToList();

		public IEnumerable<ReceivedCall> Calls(string method) => Received.Where(c => c.Method == method);

		/// <summary>
		/// Each queued status is used by exactly one later request, whatever its method.
		/// </summary>
		public void FailNext(HttpStatusCode status, int times = 1)
		{
			for (int i = 0; i < times; i++)
			{
				_failures.Enqueue(status);
			}
		}

		protected override void Handle(HttpListenerRequest request, string body, HttpListenerResponse response)
		{
			// The service is the second-to-last path segment, unescaped, and the method the last:
			// "/a/b%20c/LogCountAsync" gives service "b c" and method "LogCountAsync"; earlier
			// segments are ignored.
			var parts = request.Url.AbsolutePath.Trim('/').Split('/');
			if (request.HttpMethod != "POST" || parts.Length < 2)
			{
				Answer(response, HttpStatusCode.NotFound, "text/plain", "not found");
				return;
			}

			// A blank body becomes an empty object; a body that is not a JSON object throws, and
			// LocalListener answers 500.
			var call = new ReceivedCall(Uri.UnescapeDataString(parts[parts.Length - 2]), parts[parts.Length - 1],
				request.Headers["Authorization"], string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body));

			// Checked after parsing, so a call answered with a failure is not kept in Received.
			if (_failures.TryDequeue(out var failure))
			{
				Say($"{call.Service}/{call.Method}: answered {(int)failure}");
				Answer(response, failure, "text/plain", "refused by the stand-in");
				return;
			}

			_received.Enqueue(call);
			Say($"{call.Service}/{call.Method}: {call.Body.ToString(Newtonsoft.Json.Formatting.None)}");
			switch (call.Method)
			{
				case "GetClientConfigurationAsync":
					Answer(response, HttpStatusCode.OK, "application/json", ClientConfigurationJson);
					break;
				case "GetAPMConfigurationAsync":
					Answer(response, HttpStatusCode.OK, "application/json", APMConfigurationJson);
					break;
				default:
					// Other methods get 200 with an empty body.
					Answer(response, HttpStatusCode.OK, "application/json", string.Empty);
					break;
			}
		}
	}

	public class ReceivedCall
	{
		public ReceivedCall(string service, string method, string authorization, JObject body)
		{
			Service = service;
			Method = method;
			Authorization = authorization;
			Body = body;
		}

		public string Service { get; }

		public string Method { get; }

		public string Authorization { get; }

		public JObject Body { get; }
	}
}
