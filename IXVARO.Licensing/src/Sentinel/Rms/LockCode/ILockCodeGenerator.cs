/*
 * Contract producing a lock code string, either by default or for a named machine.
 */
namespace IXVARO.Licensing.Sentinel.Rms.LockCode
{
    internal interface ILockCodeGenerator
    {
        string Generate();
        string Generate(string machineName);
    }
}
