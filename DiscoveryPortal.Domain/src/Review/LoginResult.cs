/*
 * Reports whether a login succeeded, with an error message when it did not.
 */
namespace DiscoveryPortal.Domain.Review;

public sealed record LoginResult
{
    public string ErrorMessage { get; set; }

    public bool IsValid { get; set; }

    /// <summary>
    /// Shared successful result with no error message set.
    /// </summary>
    public static LoginResult Valid { get; } = new()
    {
        IsValid = true
    };
}
