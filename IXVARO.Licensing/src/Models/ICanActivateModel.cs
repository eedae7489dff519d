namespace IXVARO.Licensing.Models
{
    /// <summary>
    /// Whether the connected server allows activation and undocking.
    /// </summary>
    internal interface ICanActivateModel
    {
        bool CanActivate();

        bool CanUndock();
    }
}
