/*
 * Carries the context, message and success flag of a desktop response.
 */
namespace DiscoveryPortal.Jobs.EsiaDesktop
{
    internal class EsiaDesktopResponse
    {
        public string Context { get; init; }
        public string Message { get; init; }
        public bool Success { get; init; }
    }
}
