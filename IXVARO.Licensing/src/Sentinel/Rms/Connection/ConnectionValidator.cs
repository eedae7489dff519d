/*
 * Decides whether the RMS core is already connected to a requested license server. The current
 * contact server counts as a match if its name equals the request, ignoring case. It also counts
 * if the local machine name check classes both names as local, for example two different names
 * that both mean this machine.
 */
using System;
using VELMELIA.Logging;
using IXVARO.Licensing.Common.MachineName;

namespace IXVARO.Licensing.Sentinel.Rms.Connection;

internal class ConnectionValidator : IConnectionValidator
{
    private readonly IRmsCore RmsCore;
    private readonly ILocalMachineNameCheck LocalMachineNameCheck;

    public ConnectionValidator(IRmsCore rmsCore, ILocalMachineNameCheck localMachineNameCheck)
    {
        RmsCore = rmsCore;
        LocalMachineNameCheck = localMachineNameCheck;
    }

    public bool IsAlreadyConnected(string licenseServer)
    {
        Log.Trace("Calling ConnectionValidator.IsAlreadyConnected().");
        Log.Trace("ConnectionValidator.IsAlreadyConnected() calling RmsCore.GetContactServer().");
        RmsCore.GetContactServer(out var connectedServer);
        // The comparison is called on connectedServer, so a null contact server name throws
        // instead of returning false.
        if (connectedServer.Equals(licenseServer, StringComparison.InvariantCultureIgnoreCase))
        {
            Log.Trace("ConnectionValidator.IsAlreadyConnected returned true.");
            return true;
        }

        Log.Trace("ConnectionValidator.IsAlreadyConnected() returned {0}", LocalMachineNameCheck.IsLocal(licenseServer) && LocalMachineNameCheck.IsLocal(connectedServer));
        return LocalMachineNameCheck.IsLocal(licenseServer) && LocalMachineNameCheck.IsLocal(connectedServer);
    }
}
