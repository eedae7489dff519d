/*
 * Serves a GET endpoint that reads time zones from the injected domain manager and maps each one
 * into the API record.
 */
using DiscoveryPortal.Api.Infrastructure;
using DiscoveryPortal.Domain.TimeZones;
using System.Linq;
using System.Web.Http;

namespace DiscoveryPortal.Api.TimeZone;

public sealed class TimeZonesController : PortalController
{
    private readonly TimeZoneManager timeZoneManager;

    public TimeZonesController(TimeZoneManager timeZoneManager)
    {
        this.timeZoneManager = timeZoneManager;
    }
    
    [HttpGet]
    public IHttpActionResult GetTimeZones()
    {
        var result = new GetTimeZonesResponse
        {
            Timezones =
                timeZoneManager
                    .GetTimezones()
                    .Select(t => new ApiTimeZone { Id = t.Id, Name = t.Name, IsSystemDefault = t.IsSystemTimezone })
                    .ToList()
        };
        return Ok(result);
    }
}
