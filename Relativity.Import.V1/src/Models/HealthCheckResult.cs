/*
 * Immutable health status: a flag and a message, both set only by the constructor.
 */
namespace Relativity.Import.V1.Models
{
	public class HealthCheckResult
	{
		public HealthCheckResult(bool isHealthy, string message)
		{
			IsHealthy = isHealthy;
			Message = message;
		}

		public bool IsHealthy { get; }
		public string Message { get; }
	}
}
