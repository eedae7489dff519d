/*
 * Immutable settings record holding a list of server names, an attempt count, and a delay in
 * seconds that defaults to 4.
 */
using System.Collections.Generic;

namespace DiscoveryPortal.Infrastructure.Licensing
{
    public record LicensingConfiguration
    {
        public IReadOnlyCollection<string> NtpServers { get; init; }
        public int ValidationAttempts { get; init; }
        public int ValidationDelaySeconds { get; init; } = 4;
    }
}
