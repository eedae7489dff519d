/*
 * Builds a license model, given a callback whose one method is OnConnectionLost.
 */
using IXVARO.Licensing.Services.Feature;

namespace IXVARO.Licensing.Models
{
    internal interface ILicenseModelFactory
    {
        ILicenseModel Create(IConnectionLostCallback connectionLostCallback);
    }
}
