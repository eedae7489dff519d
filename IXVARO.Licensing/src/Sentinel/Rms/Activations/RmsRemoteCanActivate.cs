/*
 * Decides whether activation and undocking are allowed by generating a lock code for the server
 * the RMS core currently contacts. Both checks are identical: they pass only when the generator
 * returns a non-blank lock code, so a null, empty or whitespace result blocks both.
 */
using VELMELIA.Logging;
using IXVARO.Licensing.Sentinel.Rms.LockCode;

namespace IXVARO.Licensing.Sentinel.Rms.Activations;

internal class RmsRemoteCanActivate : IRmsRemoteCanActivate
{
    private readonly ILockCodeGenerator MachineIdGenerator;
    private readonly IRmsCore RmsCore;

    public RmsRemoteCanActivate(IRmsCore rmsCore, ILockCodeGenerator machineIdGenerator)
    {
        RmsCore = rmsCore;
        MachineIdGenerator = machineIdGenerator;
    }

    public bool CanActivate()
    {
        Log.Trace("RmsRemoteCanActivate.CanActivate() calling RmsCore.GetContactServer().");
        RmsCore.GetContactServer(out var connectedServer);
        var lockCode = MachineIdGenerator.Generate(connectedServer);

        return !string.IsNullOrWhiteSpace(lockCode);
    }

    public bool CanUndock()
    {
        Log.Trace("RmsRemoteCanActivate.CanUndock() calling RmsCore.GetContactServer().");
        RmsCore.GetContactServer(out var connectedServer);
        var lockCode = MachineIdGenerator.Generate(connectedServer);

        return !string.IsNullOrWhiteSpace(lockCode);
    }
}
