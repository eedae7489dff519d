/*
 * Produces a machine lock code string by asking IRmsCore for lock code information, always using
 * the default lock selector from IMachineIdConfiguration. The parameterless overload targets the
 * local machine through "localhost", while the other overload passes the given machine name as the
 * license server.
 */
using VELMELIA.Logging;
using IXVARO.Licensing.Sentinel.DataObjects.Info;

namespace IXVARO.Licensing.Sentinel.Rms.LockCode
{
    internal class LockCodeGenerator : ILockCodeGenerator
    {
        private const string LocalLicenseServerName = "localhost";
        private readonly IMachineIdConfiguration MachineIdConfiguration;

        private readonly IRmsCore RmsCore;

        public LockCodeGenerator(IRmsCore rmsCore, IMachineIdConfiguration machineIdConfiguration)
        {
            RmsCore = rmsCore;
            MachineIdConfiguration = machineIdConfiguration;
        }

        public string Generate()
        {
            return GetLockCode(LocalLicenseServerName, MachineIdConfiguration.GetDefaultLockSelector());
        }

        public string Generate(string machineName)
        {
            return GetLockCode(machineName, MachineIdConfiguration.GetDefaultLockSelector());
        }

        private string GetLockCode(string licenseServer, int lockSelector)
        {
            Log.Trace("Calling LockCodeGenerator.GetLockCode() for licenseServer '{LicenseServer}' and lockSelector 0x{LockSelector:X}.", licenseServer, lockSelector);

            Log.Trace("LockCodeGenerator.GetLockCode() calling RmsCore.GetLockCodeInfo().");
            // The return value of this call is not used; Value is read straight from the out
            // result.
            RmsCore.GetLockCodeInfo(licenseServer, lockSelector, out var lockCode);

            Log.Trace("LockCodeGenerator.GetLockCode() returned RmsLockCodeInfo {LockCode}.", lockCode);

            return lockCode.Value;
        }
    }
}
