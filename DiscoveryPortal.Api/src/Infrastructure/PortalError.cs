/*
 * Error body sent to clients; IsPortalError defaults to true, so both factories produce it set.
 */
namespace DiscoveryPortal.Api.Infrastructure;

public record PortalError(
    string Message,
    bool IsPortalError = true
)
{
    public static PortalError From(string message)
    {
        return new PortalError(message);
    }

    public static PortalError From(Exception ex)
    {
        return new PortalError(ex.Message);
    }
}
