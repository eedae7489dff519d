namespace IXVARO.Licensing.Sentinel.Rms.Licenses
{
    /// <summary>
    /// Lending licenses for offline use and returning them.
    /// </summary>
    internal interface IRmsUnDockReDockService : IRmsUnDockLicense, IRmsReDockLicense
    {
    }
}
