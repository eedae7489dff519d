/*
 * Contract that activates a license key and returns the result as a string.
 */
namespace IXVARO.Licensing.Sentinel.Ems.Activation
{
    internal interface IOnlineEidActivator
    {
        string ActivateEid(string licenseKey);
    }
}
