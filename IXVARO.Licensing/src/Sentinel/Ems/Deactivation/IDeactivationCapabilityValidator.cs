/*
 * Public contract answering, with no input, whether deactivation is possible.
 */
namespace IXVARO.Licensing.Sentinel.Ems.Deactivation
{
    public interface IDeactivationCapabilityValidator
    {
        bool CanDeactivate();
    }
}
