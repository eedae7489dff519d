/*
 * The fluent builder step that takes telemetry sinks and moves on to naming the client.
 */
using Relativity.TransferApi.Interfaces.Telemetry;

namespace Relativity.TransferApi.Azure.Interfaces.Clients
{
    public interface ITelemetryRequiredParam<out T>
    {
        IClientNameRequiredParam<T> WithTelemetry(params ITelemetrySink[] telemetrySinks);
    }
}
