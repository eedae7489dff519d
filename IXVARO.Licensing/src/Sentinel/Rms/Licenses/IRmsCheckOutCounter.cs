/*
 * Contract that returns a count of checked-out licenses, taking no server.
 */
namespace IXVARO.Licensing.Sentinel.Rms.Licenses
{
    internal interface IRmsCheckOutCounter
    {
        int GetCheckedOutCount();
    }
}
