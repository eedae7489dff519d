/*
 * Wraps a native handle as a long so it can be passed between link calls.
 */
namespace OILink.API
{
    public interface IOIHandle
    {
        long handle { get; }
    }
}
