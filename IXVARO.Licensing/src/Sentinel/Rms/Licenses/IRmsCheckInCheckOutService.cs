namespace IXVARO.Licensing.Sentinel.Rms.Licenses
{
    /// <summary>
    /// Check-out, check-in, counting and validation of the licenses this process holds.
    /// </summary>
    internal interface IRmsCheckInCheckOutService : IRmsCheckInLicense, IRmsCheckOutLicense, IRmsCheckOutValidator, IRmsCheckOutCounter
    {
    }
}
