/*
 * Reads and writes key/value rows in the general configuration table. The synchronous add, update
 * and bulk-read methods run their async versions on a pool thread and block through RunSync. The
 * single-key reads run their own synchronous query instead. An update writes an audit entry after
 * the row is changed; an insert writes none.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using VELMELIA.WorkflowEngine.Common;
using VELMELIA.WorkflowEngine.Repository;

namespace VELMELIA.WorkflowEngine.DatabaseRepository
{
    internal sealed class GeneralSettingsDatabaseRepository : IGeneralSettingsRepository
    {
        /// <summary>
        /// Starts every audit entry this class writes, so its entries can be told apart from other
        /// entries in the audit log.
        /// </summary>
        private const string AuditLogPrefix = "[GeneralSetting] ";
        private readonly IAuditLogRepository AuditLog;
        private readonly QueryExecutor Qex;

        internal GeneralSettingsDatabaseRepository(QueryExecutor qex, IAuditLogRepository auditLogRepository)
        {
            Qex = qex;
            AuditLog = auditLogRepository;
        }

        public void AddGeneralSetting(string settingKey, string settingValue)
        {
            Task.Run(() => {
                return AddGeneralSettingAsync(settingKey, settingValue);
            }).RunSync();
        }

        /// <summary>
        /// Inserts without first checking whether the key already exists, and writes no audit
        /// entry.
        /// </summary>
        public async Task AddGeneralSettingAsync(string settingKey, string settingValue)
        {
            await Qex.ReturnsNothing().WithText(
@"
INSERT INTO [dbo].[GeneralConfiguration] 
([ConfigurationKey], [ConfigurationValue]) 
VALUES (@configurationKey, @configurationValue)
")
            .AddStringParameter("@configurationKey", settingKey)
            .AddStringParameter("@configurationValue", settingValue).ExecuteAsync().ConfigureAwait(false);
        }

        public string GetGeneralSetting(string key)
        {
            return Qex.ReturnsScalar<string>()
                .WithText("SELECT [ConfigurationValue] FROM [dbo].[GeneralConfiguration] WHERE [ConfigurationKey] = @configurationKey")
                .AddStringParameter("@configurationKey", key).Execute();
        }

        public async Task<string> GetGeneralSettingAsync(string key)
        {
            return await Qex.ReturnsScalar<string>()
                .WithText("SELECT [ConfigurationValue] FROM [dbo].[GeneralConfiguration] WHERE [ConfigurationKey] = @configurationKey")
                .AddStringParameter("@configurationKey", key).ExecuteAsync().ConfigureAwait(false);
        }

        public GeneralConfigurationSettings GetGeneralSettings()
        {
            return Task.Run(GetGeneralSettingsAsync).RunSync();
        }

        /// <summary>
        /// Loads every row and turns it into a dictionary; ToDictionary throws ArgumentException if
        /// two rows share a key.
        /// </summary>
        public async Task<GeneralConfigurationSettings> GetGeneralSettingsAsync()
        {
            return new GeneralConfigurationSettings(
                (await Qex.ReturnsCollection(ParseGeneralSetting)
                    .WithText("SELECT [ConfigurationKey], [ConfigurationValue] FROM [dbo].[GeneralConfiguration]")
                    .ExecuteAsync().ConfigureAwait(false)).ToDictionary(k => k.Key, v => v.Value));
        }

        /// <summary>
        /// int.Parse throws ArgumentNullException on null, FormatException on non-numeric text, and
        /// OverflowException outside the int range. For example, "30" gives 30, and "abc" throws.
        /// DatabaseRepositoryProvider's timeout check relies on these exceptions to decide whether
        /// the setting was read.
        /// </summary>
        public int GetIntGeneralSetting(string key)
        {
            return int.Parse(GetGeneralSetting(key));
        }

        public async Task<int> GetIntGeneralSettingAsync(string key)
        {
            return int.Parse(await GetGeneralSettingAsync(key).ConfigureAwait(false));
        }

        public void UpdateGeneralSetting(string settingKey, string settingValue)
        {
            Task.Run(() => {
                return UpdateGeneralSettingAsync(settingKey, settingValue);
            }).RunSync();
        }

        /// <summary>
        /// The audit entry is written only after the update finishes without an exception. It is
        /// still written when no row matched the key.
        /// </summary>
        public async Task UpdateGeneralSettingAsync(string settingKey, string settingValue)
        {
            await Qex.ReturnsNothing().WithText(
@"
UPDATE [dbo].[GeneralConfiguration] 
SET [ConfigurationValue] = @configurationValue 
WHERE [ConfigurationKey] = @configurationKey
")
            .AddStringParameter("@configurationKey", settingKey)
            .AddStringParameter("@configurationValue", settingValue).ExecuteAsync().ConfigureAwait(false);
            // For example, key DatabaseCommandTimeout and value 60 give "[GeneralSetting] Updated
            // key: DatabaseCommandTimeout to value: 60".
            await AuditLog.AddLogEntryAsync(AuditLogPrefix + "Updated key: " + settingKey + " to value: " + settingValue);
        }

        /// <summary>
        /// Column names must match those in the bulk SELECT in GetGeneralSettingsAsync.
        /// </summary>
        private KeyValuePair<string, string> ParseGeneralSetting(DbDataReader reader)
        {
            string key = reader.GetString("ConfigurationKey");
            string value = reader.GetString("ConfigurationValue");
            return new KeyValuePair<string, string>(key, value);
        }
    }
}
