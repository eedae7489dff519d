using DiscoveryPortal.Common;

namespace DiscoveryPortal.Ixvaro.Fields;

/// <summary>
/// Field identifiers are compared by their string value, and either form converts to the other
/// implicitly.
/// </summary>
public class IxvaroFieldId : IdentityValueObject<string>
{
    #region Constructors

    public IxvaroFieldId(string value) : base(value)
    {
    }

    #endregion

    /// <summary>
    /// Converting a null IxvaroFieldId throws NullReferenceException, because the value is read
    /// without a check.
    /// </summary>
    public static implicit operator string(
        IxvaroFieldId id)
    {
        return id.value;
    }

    /// <summary>
    /// This lets string literals be assigned directly, as in IxvaroFieldIds.
    /// </summary>
    public static implicit operator IxvaroFieldId(
        string value)
    {
        return new IxvaroFieldId(value);
    }
}
