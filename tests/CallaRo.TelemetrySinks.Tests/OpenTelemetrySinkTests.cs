using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using CallaRo.Core.Logging.Authentication;
using CallaRo.TelemetrySinks.OpenTelemetry;
using Relativity.TransferApi.Interfaces.Telemetry;
using Serilog;
using Xunit;

namespace CallaRo.TelemetrySinks.Tests
{
	public class OpenTelemetrySinkTests
	{
		/// <summary>A plain OTLP/HTTP endpoint on 127.0.0.1 that records what it receives.</summary>
		private sealed class OtlpListener : IDisposable
		{
			private readonly HttpListener _listener = new HttpListener();
			public readonly ConcurrentQueue<(string Path, string Auth, byte[] Body)> Received = new ConcurrentQueue<(string, string, byte[])>();

			public OtlpListener()
			{
				// Binding port 0 lets the system choose a free port. The probe is stopped so
				// HttpListener can take that port.
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				Port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				_listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
				_listener.Start();
				Task.Run(async () =>
				{
					while (_listener.IsListening)
					{
						HttpListenerContext c;
						// GetContextAsync throws once Dispose closes the listener. Returning ends
						// the loop.
						try { c = await _listener.GetContextAsync(); } catch { return; }
						var ms = new MemoryStream();
						c.Request.InputStream.CopyTo(ms);
						// The header is read under the name passed as the third Configuration
						// argument. The test expects the key there.
						Received.Enqueue((c.Request.Url.AbsolutePath, c.Request.Headers["Bearer"], ms.ToArray()));
						c.Response.StatusCode = 200;
						c.Response.ContentType = "application/x-protobuf";
						c.Response.Close();
					}
				});
			}

			public int Port { get; }

			public void Dispose() => _listener.Close();
		}

		private sealed class JobFinished : ITelemetryEvent
		{
			public string Name => "Job Finished";
			public Guid CorrelationId { get; set; }
			public DateTime Timestamp => DateTime.UtcNow;
			public IReadOnlyDictionary<string, object> Dimensions { get; set; }
		}

		[Fact]
		public async Task SendsEventWithItsAttributesToTheLogsEndpoint()
		{
			using var otlp = new OtlpListener();
			var jobId = Guid.NewGuid();
			var configuration = new Configuration($"http://127.0.0.1:{otlp.Port}", "k3y", "Bearer", "instance-1");
			var attributes = new Dictionary<string, object> { ["client.name"] = "sink-test" };

			ITelemetrySink sink = new OpenTelemetrySinkFactory().Create(configuration, new LoggerConfiguration().CreateLogger(), jobId, attributes);
			await sink.SendEventAsync(new JobFinished
			{
				CorrelationId = jobId,
				Dimensions = new Dictionary<string, object> { ["job.total_bytes"] = 4096L, ["job.result"] = "Completed" },
			});
			sink.Dispose();

			// Exports can arrive after the sink is disposed, so the queue is polled every 100 ms
			// for up to 20 seconds.
			var deadline = DateTime.UtcNow.AddSeconds(20);
			(string Path, string Auth, byte[] Body) logs = default;
			while (DateTime.UtcNow < deadline && logs.Path == null)
			{
				foreach (var r in otlp.Received)
				{
					// Requests to other paths are ignored. If several logs requests arrive, the
					// last one seen is kept.
					if (r.Path == "/garmevex/v1/logs") logs = r;
				}
				await Task.Delay(100);
			}

			Assert.Equal("/garmevex/v1/logs", logs.Path);
			Assert.Equal("k3y", logs.Auth);
			// The body is protobuf, but its string fields are stored as raw UTF-8, so Contains
			// works on the decoded text.
			string body = Encoding.UTF8.GetString(logs.Body);
			Assert.Contains("Job Finished", body);
			Assert.Contains("Completed", body);
			Assert.Contains("job.total_bytes", body);
			// The factory's attributes must travel with the event, not only the event's own
			// dimensions.
			Assert.Contains("sink-test", body);
		}

		[Fact]
		public void RejectsConfigurationItCannotUse()
		{
			var factory = new OpenTelemetrySinkFactory();
			var logger = new LoggerConfiguration().CreateLogger();
			var attributes = new Dictionary<string, object>();

			// A base address with no scheme is refused when the sink is created. The message names
			// the bad value.
			var relative = Assert.Throws<InvalidOperationException>(() => factory.Create(new Configuration("garmevex.local", "k", "Bearer", null), logger, Guid.NewGuid(), attributes));
			Assert.Contains("garmevex.local", relative.Message);
			Assert.Throws<ArgumentNullException>(() => factory.Create(null, logger, Guid.NewGuid(), attributes));
			// An empty key is refused by Configuration itself, before any factory is involved.
			Assert.Throws<ArgumentException>(() => new Configuration("http://127.0.0.1:1", string.Empty, "Bearer", null));
		}
	}
}
