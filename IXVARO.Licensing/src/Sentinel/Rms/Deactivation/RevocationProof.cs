namespace IXVARO.Licensing.Sentinel.Rms.Deactivation;

/// <summary>
/// A revocation proof for a specific activation.
/// </summary>
public record RevocationProof
{
    /// <summary>
    /// The activation identifier.
    /// </summary>
    public string ActivationId { get; set; }

    /// <summary>
    /// The proof that the activation should be revoked.
    /// </summary>
    public string Proof { get; set; }
}
