/*
 * Carries the outcome of a connection test: validity plus any error message.
 */
namespace DiscoveryPortal.Api.Ixvaro;

internal sealed class IxvaroTestConnectionResponse
{
    public string ErrorMessage { get; set; }

    public bool IsValid { get; set; }
}
