/*
 * Names the two license kinds the component distinguishes.
 */
namespace ZalsaRen.Analytics.NearDuplicate
{
    public enum LicenseType
    {
        IxvaroTemp,
        Unlicensed
    }
}
