/*
 * Carries PST paths and a backup flag, defaulting to an empty list and no backups, and ToApi
 * copies both into the domain scan-and-repair configuration.
 */
using System.Collections.Generic;

using DiscoveryPortal.Domain.DataWrangling.Configs;

namespace DiscoveryPortal.Api.DataWrangling.Requests;

public class ScanAndRepairPstsRequest
{
    public bool                   CreateBackups { get; init; } = false;
    public IEnumerable<string> PstFilePaths  { get; init; } = new List<string>();

    public ScanAndRepairPstsConfiguration ToApi() =>
        new() { CreateBackups = CreateBackups, PstFilePaths = PstFilePaths };
}
