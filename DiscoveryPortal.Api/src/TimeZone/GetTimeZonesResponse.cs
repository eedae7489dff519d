/*
 * Wraps the time zone list sent to clients; only this assembly can set it.
 */
using System.Collections.Generic;

namespace DiscoveryPortal.Api.TimeZone;

public sealed class GetTimeZonesResponse
{
    public IReadOnlyCollection<ApiTimeZone> Timezones { get; internal set; }
}
