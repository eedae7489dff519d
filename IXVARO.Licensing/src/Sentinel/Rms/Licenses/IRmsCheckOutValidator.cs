/*
 * Contract that reports whether the licenses held on a server are still valid.
 */
namespace IXVARO.Licensing.Sentinel.Rms.Licenses
{
    internal interface IRmsCheckOutValidator
    {
        bool AreLicensesValid(string licenseServer);
    }
}
