/*
 * Outcome of a Relativity login check: a validity flag and an error message.
 */
namespace DiscoveryPortal.Domain.Relativity
{
    public sealed class RelativityLoginResult
    {
        public string ErrorMessage { get; init; }
        public bool IsValid { get; init; }
    }
}
