using System;
using System.IO;
using System.Threading;
using Relativity.Services.ServiceProxy;
using Relativity.Telemetry.MetricsCollection;

namespace RelativityTelemetryMetricsCollection.Example
{
	/// <summary>
	/// A caller of the metrics collector: logs counts, gauges, timers and point-in-time values,
	/// times an operation, and disposes the collector, which sends what is queued in batches to
	/// the metrics collection service.
	/// usage: RelativityTelemetryMetricsCollection.Example serviceUrl username password
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length != 3)
			{
				Console.Error.WriteLine("usage: RelativityTelemetryMetricsCollection.Example <serviceUrl> <username> <password>");
				return 2;
			}

			return Run(new Uri(args[0]), args[1], args[2], Console.Out);
		}

		public static int Run(Uri serviceUrl, string username, string password, TextWriter output)
		{
			var workspace = new Guid("11111111-2222-3333-4444-555555555555");
			using (var collector = new MetricsCollector(serviceUrl, () => new UsernamePasswordCredentials(username, password)))
			{
				collector.LogCount("example.documents", workspace, 2);
				collector.LogCount("example.documents", workspace, 3);
				collector.LogGauge("example.queue", workspace, 17);
				collector.LogTimer("example.step", workspace, 10L);
				collector.LogTimer("example.step", workspace, 30.0);
				collector.LogPointInTimeString("example.version", workspace, "1.2.3");
				collector.LogPointInTimeLong("example.size", workspace, 4096);
				collector.LogPointInTimeDouble("example.ratio", workspace, 0.75);
				collector.LogCount("other.documents", workspace, 1);

				using (collector.LogDuration("example.duration", workspace))
				{
					Thread.Sleep(50);
				}

				var id = collector.StartTimer("example.timed", workspace, "workflow-1");
				Thread.Sleep(20);
				collector.EndTimer(id);
				output.WriteLine("logged 11 metrics; disposing the collector flushes and sends them");
			}

			output.WriteLine("done");
			return 0;
		}
	}
}
