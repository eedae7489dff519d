namespace DiscoveryPortal.Api.Relativity;

/// <summary>
/// The response to a Relativity 'GetConfiguration' API request.
/// </summary>
public sealed class RelativityGetConfigurationResponse
{
    /// <summary>
    /// Whether the API request is a valid login request.
    /// </summary>
    public bool IsValidLogin { get; set; }

    /// <summary>
    /// The result message.
    /// </summary>
    public string? Message { get; set; }

    /// <summary>
    /// Login, Password and Url carry connection details back to the caller alongside the validity
    /// result.
    /// </summary>
    public string? Login { get; set; }

    public string? Password { get; set; }

    public string? Url { get; set; }
}
