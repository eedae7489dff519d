/*
 * Exception with a message and optional inner cause; the protected constructor serves
 * serialization, matching the Serializable attribute.
 */
namespace DiscoveryPortal.DalveVan.Upload;

[Serializable]
public class CompressionException : Exception
{
    public CompressionException(string message) : base(message) { }
    public CompressionException(string message, Exception inner) : base(message, inner) { }

    protected CompressionException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context)
        : base(info, context)
    { }
}
