using System;
using System.IO;
using System.Threading.Tasks;
using Relativity.Services.ServiceProxy;
using Relativity.Telemetry.Services.Interface;
using Relativity.Telemetry.Services.Metrics;

namespace RelativityTelemetryServices.Example
{
	/// <summary>
	/// A caller of the telemetry services contract: gets proxies of the metrics, APM and metrics
	/// configuration services, logs metrics and APM metrics, and times operations with
	/// DurationLogger, StartTimer/EndTimer and TimedOperation.
	/// usage: RelativityTelemetryServices.Example serviceUrl username password
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length != 3)
			{
				Console.Error.WriteLine("usage: RelativityTelemetryServices.Example <serviceUrl> <username> <password>");
				return 2;
			}

			return RunAsync(new Uri(args[0]), args[1], args[2], Console.Out).GetAwaiter().GetResult();
		}

		public static async Task<int> RunAsync(Uri serviceUrl, string username, string password, TextWriter output)
		{
			var workspace = new Guid("11111111-2222-3333-4444-555555555555");
			var credentials = new UsernamePasswordCredentials(username, password);
			// One authentication header is computed from the credentials and used by all three
			// proxies below.
			var factory = new KeplerServiceFactory(new KeplerServiceFactorySettings(serviceUrl, credentials.GetAuthenticationHeaderValue(), WireProtocolVersion.JSONv13));

			// Each proxy is disposed at the end of its own block before the next one is fetched.
			using (var metrics = factory.GetClient<IMetricsManager>())
			{
				await metrics.LogCountAsync("example.documents", workspace, 5);
				await metrics.LogGaugeAsync("example.queue", workspace, "workflow-1", 17);
				await metrics.LogPointInTimeStringAsync("example.version", workspace, "1.2.3");
				output.WriteLine("logged a count, a gauge and a point-in-time value");

				// The duration covers the awaited 50 ms delay and ends when the block disposes the
				// returned object.
				using (metrics.LogDuration("example.duration", workspace))
				{
					await Task.Delay(50);
				}

				output.WriteLine("DurationLogger sent the duration of an operation");

				// EndTimer must be given the id that StartTimer returned.
				var id = metrics.StartTimer("example.timed", workspace, "workflow-1");
				await Task.Delay(20);
				metrics.EndTimer(id);
				output.WriteLine("timer " + id + " ended and sent");
			}

			using (var apm = factory.GetClient<IAPMManager>())
			{
				var metric = new APMMetric { Name = "example.apm" };
				// The same metric object, with job=42 in CustomData, is passed to both the count
				// and the timed operation.
				metric.CustomData["job"] = 42;
				await apm.LogCountAsync(metric, 1);
				using (apm.LogTimedOperation(metric))
				{
					await Task.Delay(30);
				}

				output.WriteLine("logged an APM count and a TimedOperation");
			}

			using (var configuration = factory.GetClient<IMetricsConfigurationManager>())
			{
				var apmConfiguration = await configuration.GetAPMConfigurationAsync();
				// Prints only whether a configuration came back, not its content.
				output.WriteLine("APM configuration received: " + (apmConfiguration != null));
			}

			return 0;
		}
	}
}
