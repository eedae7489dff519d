using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Relativity.Services.Exceptions;
using Relativity.Services.ServiceProxy;
using Relativity.Telemetry.Services.Interface;
using Relativity.Telemetry.Services.Metrics;
using StandInServices;
using Xunit;

namespace RelativityTelemetryServices.Tests
{
	public class TelemetryServicesTests
	{
		private static MetricsService StartService()
		{
			// Empty JSON objects serve as both configurations the service returns.
			var service = new MetricsService(0, "{}", "{}");
			service.Start();
			return service;
		}

		private static KeplerServiceFactory Factory(MetricsService service)
		{
			return new KeplerServiceFactory(new KeplerServiceFactorySettings(new Uri(service.BaseAddress), "Basic dGVzdDp0ZXN0", WireProtocolVersion.JSONv13));
		}

		[Fact]
		public async Task Example_logs_metrics_and_apm_metrics_through_service_proxies_and_times_operations()
		{
			using (var service = StartService())
			{
				Assert.Equal(0, await Example.Program.RunAsync(new Uri(service.BaseAddress), "user", "pass", new StringWriter()));

				// The calls must reach the services in exactly the order the example makes them.
				var calls = service.Received.Select(c => c.Service + "/" + c.Method).ToList();
				Assert.Equal(new[]
				{
					"Metrics Manager/LogCountAsync",
					"Metrics Manager/LogGaugeAsync",
					"Metrics Manager/LogPointInTimeStringAsync",
					"Metrics Manager/LogTimerAsLongAsync",
					"Metrics Manager/LogTimerAsDoubleAsync",
					"APM Manager/LogCountAsync",
					"APM Manager/LogTimerAsync",
					"Metrics Configuration Manager/GetAPMConfigurationAsync"
				}, calls);
				var duration = service.Calls("LogTimerAsLongAsync").Single().Body;
				Assert.Equal("example.duration", (string)duration["bucket"]);
				// The measured step lasts at least 40 ms. The upper bound allows for a slow
				// machine.
				Assert.InRange((long)duration["milliseconds"], 40, 5000);
				var timed = service.Calls("LogTimerAsync").Single().Body;
				Assert.Equal("example.apm", (string)timed["metric"]["Name"]);
				Assert.Equal(42, (int)timed["metric"]["CustomData"]["job"]);
				// Every call, to each of the three services, carries the same Basic header.
				Assert.All(service.Received, c => Assert.Equal("Basic dXNlcjpwYXNz", c.Authorization));
			}
		}

		[Fact]
		public void Timers_are_keyed_by_bucket_and_workflow_and_cancelled_or_unknown_ids_send_nothing()
		{
			using (var service = StartService())
			using (var metrics = Factory(service).GetClient<IMetricsManager>())
			{
				// The timer id is bucket and workflow joined by "|". A second start with both
				// equal gives the same id, not a second timer.
				var first = metrics.StartTimer("t.bucket", Guid.Empty, "wf");
				var second = metrics.StartTimer("t.bucket", Guid.Empty, "wf");
				Assert.Equal("t.bucket|wf", first);
				Assert.Equal(first, second);

				metrics.EndTimer(first);
				metrics.EndTimer(second);
				// Ending an id twice or an unknown id sends nothing, as does ending a cancelled
				// timer. So only one timer metric arrives.
				metrics.EndTimer("unknown|id");

				var cancelled = metrics.StartTimer("t.cancelled", Guid.Empty, "");
				metrics.CancelTimer(cancelled);
				metrics.EndTimer(cancelled);

				Assert.Single(service.Calls("LogTimerAsDoubleAsync"));
			}
		}

		[Fact]
		public void A_failed_send_surfaces_from_Dispose_of_the_timing_helpers()
		{
			using (var service = StartService())
			{
				var factory = Factory(service);
				// The count 2 makes both of the following sends fail.
				service.FailNext(HttpStatusCode.InternalServerError, 2);

				var duration = factory.GetClient<IMetricsManager>().LogDuration("d", Guid.Empty);
				// The duration is sent when the helper is disposed, so the failure comes out of
				// Dispose.
				Assert.Throws<ServiceException>(() => duration.Dispose());

				var operation = factory.GetClient<IAPMManager>().LogTimedOperation(new APMMetric { Name = "op" });
				Assert.Throws<ServiceException>(() => operation.Dispose());

				// Failed calls are not recorded as received.
				Assert.Empty(service.Received);
			}
		}
	}
}
