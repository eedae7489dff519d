// Stand-in for the telemetry data contracts: the settings the metrics collection service gives
// its clients (batch size, flush timeout and poll interval in seconds, white lists, StatsD).
namespace Relativity.Services.DataContracts.DTOs.MetricsCollection
{
	public class ClientConfiguration
	{
		public int BatchSize { get; set; }

		public int FlushTimeout { get; set; }

		public int ClientConfigUpdateInterval { get; set; }

		public MetricsRegulator SUMRegulator { get; set; }

		public MetricsRegulator APMRegulator { get; set; }

		public string StatsDHostAddress { get; set; }

		public int StatsDPort { get; set; }
	}
}
