/*
 * Contract for checking one EdaLicense out of, or back into, a licensing source.
 */
namespace IXVARO.Eda.Licensing.Clients
{
    internal interface ILicenseCheckInCheckOutClient
    {
        void CheckIn(EdaLicense license);
        void CheckOut(EdaLicense license);
    }
}
