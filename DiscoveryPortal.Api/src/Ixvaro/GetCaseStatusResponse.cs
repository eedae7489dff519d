namespace DiscoveryPortal.Api.Ixvaro;

/// <summary>
/// This class represents a response to a call to get IXVARO Case Database status.
/// </summary>
public sealed class GetCaseStatusResponse
{
    /// <summary>
    /// Gets the database status for the case.
    /// </summary>
    public DiscoveryPortal.Ixvaro.IxvaroDatabaseStatus DatabaseStatus { get; set; }

    /// <summary>
    /// Gets an optional explanation describing the <see cref="DatabaseStatus"/>.
    /// </summary>
    public string Message { get; set; }
}
