/*
 * Holds the PST paths and optional start and end dates sent by a caller; ToApi copies them into a
 * domain retrieval configuration, passing the same list reference and null dates as they are.
 */
using System;
using System.Collections.Generic;

using DiscoveryPortal.Domain.DataWrangling.Configs;

namespace DiscoveryPortal.Api.DataWrangling.Requests;

public class RetrievePstFoldersRequest
{
    public IList<string> PstFilePaths   { get; init; } = new List<string>();
    public DateTime?     FilterEndDate  { get; init; }
    public DateTime?     FilterStartDate { get; init; }

    public RetrievePstFoldersConfiguration ToApi() =>
        new()
        {
            PstFilePaths = PstFilePaths, 
            FilterStartDate = FilterStartDate, 
            FilterEndDate = FilterEndDate
        };
}
