using IXVARO.Licensing.Core;

namespace IXVARO.Licensing.Models
{
    /// <summary>
    /// Builds the result of an activation from the key used and the license codes installed.
    /// </summary>
    internal interface IActivationInfoFactory
    {
        ActivationInfo CreateNew(string licenseKey, string licenseCodes);
    }
}
