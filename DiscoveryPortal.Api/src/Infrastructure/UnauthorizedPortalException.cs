/*
 * Exception for failed authorization, which PortalController.PortalUnauthorizedStatus can turn
 * into a 401 response.
 */
namespace DiscoveryPortal.Api.Infrastructure;

[Serializable]
internal sealed class UnauthorizedPortalException : Exception
{
    public UnauthorizedPortalException(string message) : base(message)
    {
    }

    public UnauthorizedPortalException(
        string message,
        Exception innerException
    ) : base(message, innerException)
    {
    }
}
