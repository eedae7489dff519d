/*
 * Declares string key/value settings storage: add, update and read single values, read one as an
 * int, or load all of them as GeneralConfigurationSettings, each in blocking and Task-returning
 * forms.
 */
using VELMELIA.WorkflowEngine.Common;
using System.ComponentModel;
using System.Threading.Tasks;

namespace VELMELIA.WorkflowEngine.Repository
{
    [ImmutableObject(true)]
    public interface IGeneralSettingsRepository
    {
        void AddGeneralSetting(string settingKey, string settingValue);
        Task AddGeneralSettingAsync(string settingKey, string settingValue);
        string GetGeneralSetting(string key);
        Task<string> GetGeneralSettingAsync(string key);
        /// <summary>
        /// WorkflowEngineConfigurationProvider reads ConfigurationRefreshSeconds from this type to
        /// time its refreshes.
        /// </summary>
        GeneralConfigurationSettings GetGeneralSettings();
        Task<GeneralConfigurationSettings> GetGeneralSettingsAsync();
        int GetIntGeneralSetting(string key);
        Task<int> GetIntGeneralSettingAsync(string key);
        void UpdateGeneralSetting(string settingKey, string settingValue);
        Task UpdateGeneralSettingAsync(string settingKey, string settingValue);
    }
}
