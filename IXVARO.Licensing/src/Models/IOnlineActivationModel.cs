/*
 * Contract that activates a license key against a license server, returning activation info.
 */
using IXVARO.Licensing.Core;
using IXVARO.Licensing.Services.Config;

namespace IXVARO.Licensing.Models
{
    internal interface IOnlineActivationModel
    {
        ActivationInfo Activate(string licenseServer, string licenseKey);
    }
}
