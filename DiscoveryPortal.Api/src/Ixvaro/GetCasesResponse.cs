using System.Collections.Generic;

namespace DiscoveryPortal.Api.Ixvaro;

/// <summary>
/// This class represents a response to a call to get all legal cases.
/// </summary>
internal sealed class GetCasesResponse
{
    /// <summary>
    /// Gets the cases recognized by IXVARO.
    /// </summary>
    public IEnumerable<IxvaroCase> Cases { get; set; }
}
