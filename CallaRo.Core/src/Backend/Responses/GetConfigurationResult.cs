/*
 * Immutable record of four nullable configuration strings, and any of them may be absent.
 */
#nullable enable
namespace CallaRo.Core.Backend.Responses
{
	internal record GetConfigurationResult(
		string? OpenTelemetryUri,
		string? OpenTelemetryAuthorizationToken,
		string? AuthorizationSchema,
		string? InstanceIdentifier);
}
