// Starts a stand-in service on 127.0.0.1 and prints what it receives until Enter is pressed
// (or, with no console input, until the process is ended).
using System;
using System.Threading;

namespace StandInServices
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length >= 4 && args[0] == "token")
			{
				// The expiry defaults to 3600 s; a non-numeric argument makes int.Parse throw.
				var expires = args.Length > 4 ? int.Parse(args[4]) : 3600;
				using (var service = new TokenService(int.Parse(args[1]), args[2], args[3], expires))
				{
					return Serve(service, "token endpoint " + service.TokenAddress + ", protected resource " + service.ResourceAddress);
				}
			}

			if (args.Length >= 2 && args[0] == "metrics")
			{
				// Defaults: batch size 500, flush timeout 5 s, white-list pattern "*".
				var batchSize = args.Length > 2 ? int.Parse(args[2]) : 500;
				var flushTimeout = args.Length > 3 ? int.Parse(args[3]) : 5;
				var whiteList = args.Length > 4 ? args[4] : "*";
				// The pattern is pasted into the JSON as it stands, so it must hold no quote or
				// backslash.
				var configuration = "{\"BatchSize\":" + batchSize + ",\"FlushTimeout\":" + flushTimeout +
					",\"ClientConfigUpdateInterval\":300,\"SUMRegulator\":{\"Patterns\":[\"" + whiteList + "\"]}," +
					"\"APMRegulator\":{\"Patterns\":[\"*\"]},\"StatsDHostAddress\":\"127.0.0.1\",\"StatsDPort\":8125}";
				using (var service = new MetricsService(int.Parse(args[1]), configuration))
				{
					return Serve(service, "metrics services at " + service.BaseAddress + ", configuration " + configuration);
				}
			}

			Console.Error.WriteLine("usage: StandInServices token <port> <clientId> <clientSecret> [expiresInSeconds]");
			Console.Error.WriteLine("       StandInServices metrics <port> [batchSize] [flushTimeoutSeconds] [whiteListPattern]");
			return 2;
		}

		private static int Serve(LocalListener service, string banner)
		{
			service.Trace += line => Console.WriteLine(line);
			service.Start();
			Console.WriteLine("listening: " + banner);
			// With redirected input ReadLine would return at once, so the process sleeps until it
			// is ended and never reaches ReadLine.
			if (Console.IsInputRedirected)
			{
				Thread.Sleep(Timeout.Infinite);
			}

			Console.ReadLine();
			return 0;
		}
	}
}
