using System.Collections.Generic;

namespace DiscoveryPortal.Api.Ixvaro;

/// <summary>
/// This class represents a response to a call to get IXVARO tags.
/// </summary>
internal sealed class GetTagsResponse
{
    /// <summary>
    /// Gets all the IXVARO tags for a case.
    /// </summary>
    public IEnumerable<IxvaroTag> Tags { get; set; }
}
