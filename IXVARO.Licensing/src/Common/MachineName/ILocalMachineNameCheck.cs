namespace IXVARO.Licensing.Common.MachineName
{
    /// <summary>
    /// Tells whether a license server name means this machine, or the standalone no-network mode.
    /// </summary>
    internal interface ILocalMachineNameCheck
    {
        bool IsLocal(string machineName);

        bool IsNoNet(string machineName);
    }
}
