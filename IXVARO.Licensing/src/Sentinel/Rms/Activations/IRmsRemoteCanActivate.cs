namespace IXVARO.Licensing.Sentinel.Rms.Activations
{
    /// <summary>
    /// Activation checks for a license server on another machine.
    /// </summary>
    internal interface IRmsRemoteCanActivate : IRmsCanActivate
    {
    }
}
