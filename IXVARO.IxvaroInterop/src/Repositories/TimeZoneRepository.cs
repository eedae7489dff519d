/*
 * Maps between TimeZoneInfo values and integer time-zone ids using the static
 * TimeZoneCache.TimeZones list of id and info pairs. Both lookups are static, so the cache
 * instance passed to the constructor is not used by them.
 */
using System;
using System.Linq;
using IXVARO.IxvaroInterop.TimeZones;

namespace IXVARO.IxvaroInterop.Repositories;

public class TimeZoneRepository : ITimeZoneRepository
{
    private readonly TimeZoneCache _cache;

    public TimeZoneRepository(TimeZoneCache cache)
    {
        _cache = cache ?? throw new ArgumentNullException(nameof(cache));
    }
        
    public static int GetTimeZoneIdForInfo(TimeZoneInfo timeZoneInfo)
    {
        var modifiedDisplayName = TimeZoneCache.RemoveGmtOffset(timeZoneInfo.DisplayName);

        // Tries four rules in order, and the first hit wins: standard name equal to the given id,
        // display name containing the name with its GMT offset removed, the reverse containment,
        // then equal base UTC offset.
        var timeZone = TimeZoneCache.TimeZones
                           .FirstOrDefault(p => p.Item2.StandardName == timeZoneInfo.Id)
                       ?? TimeZoneCache.TimeZones.FirstOrDefault(p => p.Item2.DisplayName.Contains(modifiedDisplayName))
                       ?? TimeZoneCache.TimeZones.FirstOrDefault(p => modifiedDisplayName.Contains(p.Item2.DisplayName))
                       ?? TimeZoneCache.TimeZones.FirstOrDefault(p => p.Item2.BaseUtcOffset == timeZoneInfo.BaseUtcOffset);

        // With no match the entry whose standard name is UTC is used, and First throws if the list
        // has no such entry.
        return timeZone?.Item1 ?? TimeZoneCache.TimeZones.First(p => p.Item2.StandardName == "UTC").Item1;
    }


    public static TimeZoneInfo GetTimeZoneInfoForId(int timeZoneId)
    {
        // First throws for an id that is not in the list, rather than returning a default.
        return TimeZoneCache.TimeZones.First(p => p.Item1 == timeZoneId).Item2;
    }
}
