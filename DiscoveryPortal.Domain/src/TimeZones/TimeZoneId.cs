/*
 * Wraps a time zone id string, converting implicitly to and from string.
 */
using DiscoveryPortal.Common;

namespace DiscoveryPortal.Domain.TimeZones;

public sealed record TimeZoneId : ValueRecord<string>
{
    public TimeZoneId(string value) : base(value) { }
    public static implicit operator string(TimeZoneId timeZoneId) => timeZoneId.value;
    public static implicit operator TimeZoneId(string timeZoneId) => new(timeZoneId);
}
