/*
 * Contract that sets the configuration mode from a ConfigurationMode value.
 */
using IXVARO.Licensing.Core;

namespace IXVARO.Licensing.Services.Config
{
    internal interface IConnectionModeConfigService
    {
        void SetConfigurationMode(ConfigurationMode configurationMode);
    }
}
