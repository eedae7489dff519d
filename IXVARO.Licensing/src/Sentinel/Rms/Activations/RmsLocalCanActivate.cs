/*
 * Decides whether activation and undocking are allowed by asking the RMS core which server it
 * contacts and checking that name with the local machine name check. Activation needs the contact
 * server to count as local; undocking needs only that IsNoNet is false for it.
 */
using VELMELIA.Logging;
using IXVARO.Licensing.Common.MachineName;

namespace IXVARO.Licensing.Sentinel.Rms.Activations;

internal class RmsLocalCanActivate : IRmsLocalCanActivate
{
    private readonly ILocalMachineNameCheck LocalNameListGenerator;
    private readonly IRmsCore RmsCore;

    public RmsLocalCanActivate(IRmsCore rmsCore, ILocalMachineNameCheck localNameListGenerator)
    {
        RmsCore = rmsCore;
        LocalNameListGenerator = localNameListGenerator;
    }

    public bool CanActivate()
    {
        Log.Trace("Calling RmsLocalCanActivate.CanActivate().");
        Log.Trace("RmsLocalCanActivate.CanActivate() calling RmsCore.GetContactServer().");
        RmsCore.GetContactServer(out var connectedServer);
        return LocalNameListGenerator.IsLocal(connectedServer);
    }

    public bool CanUndock()
    {
        Log.Trace("Calling RmsLocalCanActivate.CanUndock().");
        Log.Trace("RmsLocalCanActivate.CanUndock calling RmsCore.GetContactServer().");
        RmsCore.GetContactServer(out var connectedServer);
        return !LocalNameListGenerator.IsNoNet(connectedServer);
    }
}
