using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;
using Relativity.Logging;
using Relativity.Services.DataContracts.DTOs.MetricsCollection;
using Relativity.Services.Exceptions;
using Relativity.Services.InternalMetricsCollectionManager.Serialization;
using Relativity.Services.ServiceProxy;
using Relativity.Telemetry.MetricsCollection;
using Relativity.Telemetry.MetricsCollection.Queue;
using StandInServices;
using Xunit;

namespace RelativityTelemetryMetricsCollection.Tests
{
	public class MetricsCollectionTests
	{
		/// <summary>
		/// Builds the client configuration JSON. The SUM filter admits only buckets matching
		/// whiteList, and APM admits every bucket.
		/// </summary>
		private static string Configuration(int batchSize, int flushTimeout, string whiteList)
		{
			return "{\"BatchSize\":" + batchSize + ",\"FlushTimeout\":" + flushTimeout + ",\"ClientConfigUpdateInterval\":300," +
				"\"SUMRegulator\":{\"Patterns\":[\"" + whiteList + "\"]},\"APMRegulator\":{\"Patterns\":[\"*\"]}}";
		}

		private static MetricsService StartService(string configuration)
		{
			var service = new MetricsService(0, configuration);
			service.Start();
			return service;
		}

		private static IMetricsCollectionManager Proxy(MetricsService service)
		{
			// The fixed Basic header is the proxy's own authentication, separate from the
			// credentials the example takes.
			var settings = new KeplerServiceFactorySettings(new Uri(service.BaseAddress), "Basic dGVzdDp0ZXN0", WireProtocolVersion.JSONv13);
			return new KeplerServiceFactory(settings).GetClient<IMetricsCollectionManager>();
		}

		private static List<JObject> SentMetrics(MetricsService service)
		{
			// Flattens the metrics arrays of every LogMetricsAsync call into one list, so batch
			// boundaries do not matter.
			return service.Calls("LogMetricsAsync").SelectMany(c => c.Body["metrics"].Cast<JObject>()).ToList();
		}

		/// <summary>
		/// Polls every 50 ms for at most 10 seconds and returns even if the condition never holds.
		/// The assertions after it report the failure.
		/// </summary>
		private static void WaitFor(Func<bool> condition)
		{
			var end = DateTime.UtcNow.AddSeconds(10);
			while (!condition() && DateTime.UtcNow < end)
			{
				Thread.Sleep(50);
			}
		}

		[Fact]
		public void Example_metrics_are_aggregated_filtered_and_sent_in_batches_of_the_configured_size_on_flush()
		{
			// Batch size 3 with the SUM filter "example.*" means the example's "other." buckets
			// must never be sent.
			using (var service = StartService(Configuration(3, 5, "example.*")))
			{
				Assert.Equal(0, Example.Program.Run(new Uri(service.BaseAddress), "user", "pass", new StringWriter()));

				var batches = service.Calls("LogMetricsAsync").ToList();
				var metrics = SentMetrics(service);
				// The configuration is fetched once for the whole run.
				Assert.Single(service.Calls("GetClientConfigurationAsync"));
				Assert.All(batches, b => Assert.InRange(b.Body["metrics"].Count(), 1, 3));
				// Eight metrics in batches of one to three means at least three LogMetricsAsync
				// calls.
				Assert.Equal(8, metrics.Count);
				Assert.DoesNotContain(metrics, m => ((string)m["Bucket"]).StartsWith("other."));
				// Repeated counts on one bucket arrive as a single metric with the summed value,
				// 5.
				Assert.Equal(5L, (long)metrics.Single(m => (string)m["Bucket"] == "example.documents")["Value"]);
				Assert.Equal(20.0, (double)metrics.Single(m => (string)m["Bucket"] == "example.step")["Value"]);
				Assert.Equal("1.2.3", (string)metrics.Single(m => (string)m["Bucket"] == "example.version")["Value"]);
				Assert.Equal("workflow-1", (string)metrics.Single(m => (string)m["Bucket"] == "example.timed")["WorkflowID"]);
				Assert.InRange((double)metrics.Single(m => (string)m["Bucket"] == "example.duration")["Value"], 40, 5000);
				// MetricTarget 1 is SUM, matching GetMetricTargetsAsInt below.
				Assert.All(metrics, m => Assert.Equal(1, (int)m["MetricTarget"]));
				Assert.All(batches, b => Assert.StartsWith("Basic ", b.Authorization));
			}
		}

		[Fact]
		public void Configuration_polling_changes_batch_size_and_keeps_the_old_settings_when_the_service_fails()
		{
			using (var service = StartService(Configuration(4, 5, "*")))
			using (var manager = new LocalQueueConfigurationManager(Proxy(service), TimeSpan.FromSeconds(1)))
			{
				var changed = 0;
				manager.FlushTimeoutChanged += (s, e) => Interlocked.Increment(ref changed);
				// The first configuration request fails, so Start keeps the built-in defaults,
				// with a batch size of 500.
				service.FailNext(HttpStatusCode.InternalServerError);

				manager.Start();
				Assert.Equal(500, manager.BatchSize);

				// The one-second poll picks up the new JSON, and its batch size and flush timeout
				// both replace the defaults.
				service.ClientConfigurationJson = Configuration(7, 9, "*");
				WaitFor(() => manager.BatchSize == 7);

				Assert.Equal(7, manager.BatchSize);
				Assert.Equal(9, manager.FlushTimeout);
				// The handler is raised once, by the change to 9, and not by the failed first
				// request.
				Assert.Equal(1, changed);
			}
		}

		[Fact]
		public void Failed_batches_are_sent_again_but_batches_the_service_rejects_as_invalid_are_dropped()
		{
			using (var service = StartService(Configuration(2, 5, "*")))
			using (var batches = new BatchManager(Proxy(service), new NullLogger(), () => 2))
			{
				for (int i = 0; i < 3; i++)
				{
					batches.AddMetric(new Metric(DateTimeOffset.Now, "retry." + i, Guid.Empty, Guid.Empty, "", MetricTypes.Gauge, (long)i));
				}

				// After a failing flush none of the metrics count as sent. The next flush sends
				// all three, because a failed batch is kept for retry.
				service.FailNext(HttpStatusCode.InternalServerError);
				batches.BatchOutMetrics();
				Assert.Empty(SentMetrics(service));

				batches.BatchOutMetrics();
				Assert.Equal(new[] { "retry.0", "retry.1", "retry.2" }, SentMetrics(service).Select(m => (string)m["Bucket"]).OrderBy(b => b));

				batches.AddMetric(new Metric(DateTimeOffset.Now, "invalid", Guid.Empty, Guid.Empty, "", MetricTypes.Gauge, 1L));
				// A 400 marks the batch as invalid, so it is dropped and the second flush does not
				// send it again.
				service.FailNext(HttpStatusCode.BadRequest);
				batches.BatchOutMetrics();
				batches.BatchOutMetrics();
				Assert.DoesNotContain(SentMetrics(service), m => (string)m["Bucket"] == "invalid");
			}
		}

		[Fact]
		public void Serializer_fills_defaults_checks_required_keys_and_maps_targets()
		{
			var serializer = new MetricSerializer();
			var workspace = Guid.NewGuid();
			IDictionary<string, object> data = new ExpandoObject();
			data["Bucket"] = "b";
			// The target can come as a name and the type as a numeric string, so "2" reads as
			// Timer.
			data["MetricTarget"] = "sum";
			data["MetricType"] = "2";
			data["Value"] = 1.5;
			data["WorkspaceGuid"] = workspace.ToString();

			var metric = serializer.TransformForDeserialize(data);

			// Missing WorkflowID and ClientDomainGuid are filled with "" and Guid.Empty.
			Assert.Equal("", metric.WorkflowID);
			Assert.Equal(Guid.Empty, metric.ClientDomainGuid);
			Assert.Equal(workspace, metric.WorkspaceGuid);
			Assert.Equal(MetricTypes.Timer, metric.MetricType);

			// An unknown type number, an unparsable GUID and a missing Bucket each throw
			// ServiceSerializationException.
			data["MetricType"] = "99";
			Assert.Throws<ServiceSerializationException>(() => serializer.TransformForDeserialize(data));
			data["MetricType"] = "gauge";
			data["WorkspaceGuid"] = "not-a-guid";
			Assert.Throws<ServiceSerializationException>(() => serializer.TransformForDeserialize(data));
			data.Remove("Bucket");
			Assert.Throws<ServiceSerializationException>(() => serializer.TransformForDeserialize(data));

			// APM, SUM and APMandSUM map to 0, 1 and 2. All has no integer form and throws.
			Assert.Equal(0, serializer.GetMetricTargetsAsInt(MetricTargets.APM));
			Assert.Equal(1, serializer.GetMetricTargetsAsInt(MetricTargets.SUM));
			Assert.Equal(2, serializer.GetMetricTargetsAsInt(MetricTargets.APMandSUM));
			Assert.Throws<ServiceSerializationException>(() => serializer.GetMetricTargetsAsInt(MetricTargets.All));
		}
	}
}
