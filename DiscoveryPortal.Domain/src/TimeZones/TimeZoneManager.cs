/*
 * Lists the machine's time zones, built once on first use and shared by every TimeZoneManager,
 * with lookup by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DiscoveryPortal.Domain.TimeZones;

public class TimeZoneManager
{
    /// <summary>
    /// Lazy runs this once; IsSystemTimezone marks the zone whose id matches the local zone at that
    /// moment.
    /// </summary>
    private static readonly Lazy<IReadOnlyCollection<TimeZone>> TimeZoneCollection = new Lazy<IReadOnlyCollection<TimeZone>>(() => TimeZoneInfo.GetSystemTimeZones().Select(tz => new TimeZone
    {
        Id = tz.Id,
        Name = tz.DisplayName,
        IsSystemTimezone = TimeZoneInfo.Local.Id == tz.Id
    }).ToList());

    public TimeZone GetTimeZoneFromId(TimeZoneId timeZoneId)
    {
        // Returns null when no zone has a matching id.
        return TimeZoneCollection.Value.FirstOrDefault(t => t.Id == timeZoneId);
    }

    public IReadOnlyCollection<TimeZone> GetTimezones()
    {
        return TimeZoneCollection.Value;
    }
}
