/*
 * Exception whose message is meant for clients: PortalExceptionAttribute puts its message in the
 * JSON error body, while other exceptions get a generic text.
 */
namespace DiscoveryPortal.Api.Infrastructure;

[Serializable]
internal class KnownPortalException : Exception
{
    public KnownPortalException(string message) : base(message)
    {
    }

    public KnownPortalException(string message, Exception innerException) : base(message, innerException)
    {
    }

    /// <summary>
    /// Deserialization constructor that goes with the [Serializable] attribute.
    /// </summary>
    protected KnownPortalException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context
    ) : base(info, context)
    {
    }
}
