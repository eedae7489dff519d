namespace IXVARO.Licensing.Sentinel.Rms.Activations
{
    /// <summary>
    /// Activation checks for a license server on this machine.
    /// </summary>
    internal interface IRmsLocalCanActivate : IRmsCanActivate
    {
    }
}
