using System;
using System.Collections.Generic;

namespace DiscoveryPortal.Api.Ixvaro;

/// <summary>
/// This class represents a response to a call to get all case-related information.
/// </summary>
internal sealed record GetCaseResponse
{
    /// <summary>
    /// Gets the database ID of the case.
    /// </summary>
    public Guid CaseId { get; internal set; }

    /// <summary>
    /// Gets the IXVARO fields defined for the case.
    /// </summary>
    public List<IxvaroField> Fields { get; internal set; }

    /// <summary>
    /// Gets the status of the database for this case.
    /// </summary>
    public GetCaseStatusResponse Status { get; internal set; }

    /// <summary>
    /// Gets the IXVARO tags defined for the case.
    /// </summary>
    public List<IxvaroTag> Tags { get; internal set; }
}
