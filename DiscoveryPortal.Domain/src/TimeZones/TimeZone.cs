/*
 * Time zone value object made of an id, a display name and a flag for the local zone.
 */
using System.Collections.Generic;
using DiscoveryPortal.Common;

namespace DiscoveryPortal.Domain.TimeZones;

public sealed class TimeZone : ValueObject
{
    public TimeZoneId Id { get; set; }

    public bool IsSystemTimezone { get; set; }

    public string Name { get; set; }

    /// <summary>
    /// Only Id is yielded, so Name and IsSystemTimezone are left out.
    /// </summary>
    protected override IEnumerable<object> GetAtomicValues()
    {
        yield return Id;
    }
}
