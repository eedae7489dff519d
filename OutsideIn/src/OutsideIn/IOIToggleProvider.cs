/*
 * Reports whether a toggle, looked up by name, is enabled.
 */
namespace OutsideIn
{
    public interface IOIToggleProvider
    {
        bool IsEnabledByName(string name);
    }
}
