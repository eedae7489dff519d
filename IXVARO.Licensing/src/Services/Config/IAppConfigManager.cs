/*
 * Contract for reading and writing named string configuration values.
 */
namespace IXVARO.Licensing.Services.Config
{
    internal interface IAppConfigManager
    {
        string ReadConfigValue(string name);

        void WriteConfigValue(string name, string value);
    }
}
