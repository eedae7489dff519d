namespace DiscoveryPortal.Api.Relativity;

/// <summary>
/// The Relativity login request result.
/// </summary>
public class RelativityLoginResponse
{
    /// <summary>
    /// Whether the sign-in request was valid.
    /// </summary>
    public bool IsValidLogin { get; set; }

    /// <summary>
    /// The result message.
    /// </summary>
    public string? Message { get; set; }
}
