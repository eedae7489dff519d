/*
 * Contract that supplies the default lock selector, an int like the lockSelector taken by
 * IRmsCore's info calls.
 */
namespace IXVARO.Licensing.Sentinel.Rms.LockCode
{
    internal interface IMachineIdConfiguration
    {
        int GetDefaultLockSelector();
    }
}
