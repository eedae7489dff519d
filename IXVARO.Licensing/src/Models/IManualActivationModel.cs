/*
 * Contract that activates from a file path against a license server, returning activation info.
 */
using IXVARO.Licensing.Core;

namespace IXVARO.Licensing.Models
{
    internal interface IManualActivationModel
    {
        ActivationInfo ActivateFile(string licenseServer, string filepath);
    }
}
