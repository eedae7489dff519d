/*
 * Reads and writes named string settings in the Polaris Settings table and converts them to typed
 * values: the hash method, the cluster and family thresholds, and the size limit for precise
 * comparison. Each getter falls back to a fixed default when the stored value does not parse. Each
 * setter stores the value's ToString form through one upsert. All SQL passes the name and value as
 * parameters.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using IXVARO.Analytics.Common.Database;
using IXVARO.Analytics.Common.ExtensionMethods;

namespace ZalsaRen.Analytics.NearDuplicate.Project.Database
{
    internal class SettingsRepository : ISettingsRepository
    {
        private readonly IDatabase _database;

        private const string HashMethod = "HashMethod";
        private const string ClusterThreshold = "ClusterThreshold";
        private const string FamilyThreshold = "FamilyThreshold";
        /// <summary>
        /// The constant's name differs from the key it stores: the row is named
        /// FastComparisonSizeThreshold.
        /// </summary>
        private const string MaximumSizeForPreciseComparison = "FastComparisonSizeThreshold";
        
        public SettingsRepository(IDatabase database)
        {
            if (database == null)
                throw new ArgumentNullException(nameof(database));

            _database = database;
        }

        public HashType GetHashMethod()
        {
            var hashMethod = GetSetting(HashMethod);

            // Parsing ignores case, and any value that does not parse as a HashType, such as null
            // or an unknown name, yields Sha256.
            if (!Enum.TryParse(hashMethod, true, out HashType result))
                result = HashType.Sha256;

            return result;
        }

        public void SetHashMethod(HashType hashMethod)
        {
            SetSetting(HashMethod, hashMethod.ToString());
        }

        public byte GetClusterThreshold()
        {
            var threshold = GetSetting(ClusterThreshold);

            // An unparsable value gives 255, which is outside the 0 to 100 range the setter
            // allows.
            if (!byte.TryParse(threshold, out var result))
                result = 255;

            return result;
        }

        public void SetClusterThreshold(byte value)
        {
            // A byte cannot be negative, so this check keeps stored thresholds within 0 to 100.
            if (value > 100)
                throw new ArgumentOutOfRangeException(nameof(value), "Threshold cannot be greater than 100");

            SetSetting(ClusterThreshold, value.ToString());
        }

        public byte GetFamilyThreshold()
        {
            var threshold = GetSetting(FamilyThreshold);

            // Same 255 fallback as the cluster threshold.
            if (!byte.TryParse(threshold, out var result))
                result = 255;

            return result;
        }

        public void SetFamilyThreshold(byte value)
        {
            if (value > 100)
                throw new ArgumentOutOfRangeException(nameof(value), "Threshold cannot be greater than 100");

            SetSetting(FamilyThreshold, value.ToString());
        }

        public int GetMaximumSizeForPreciseComparison()
        {
            var maximumSize = GetSetting(MaximumSizeForPreciseComparison);

            // An unparsable value gives -1, the same value SqlProjectFactory.InstallProject stores
            // by default.
            if (!int.TryParse(maximumSize, out var result))
                result = -1;

            return result;
        }

        public void SetMaximumSizeForPreciseComparison(int value)
        {
            // Unlike the thresholds, this value has no range check, and negative values are stored
            // as given.
            SetSetting(MaximumSizeForPreciseComparison, value.ToString());
        }

        internal string GetSetting(string name)
        {
            // Looks up the row by name and reads its first column as a nullable string.
            return _database.ExecuteScalar(
                "SELECT [value] FROM [Polaris].[Settings] WHERE [Name] = @name",
                reader => reader.GetStringNullable(0),
                CommandType.Text,
                new SqlParameter("@name", name)
            );
        }

        internal void SetSetting(string name, string value)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));

            if (value == null)
                throw new ArgumentNullException(nameof(value));

            // Updates the row if the name exists and inserts it otherwise, so the client writes
            // each name without doing a separate read first.
            const string cmdStr = "IF EXISTS " +
                                  "( SELECT * " +
                                  "  FROM [Polaris].[Settings] " +
                                  "  WHERE [name] = @name ) " +
                                  "  UPDATE [Polaris].[Settings] " +
                                  "  SET [value] = @value " +
                                  "  WHERE [name] = @name " +
                                  "ELSE " +
                                  "  INSERT INTO [Polaris].[Settings] ([name], [value]) VALUES (@name, @value)";

            _database.ExecuteNonQuery(
                cmdStr, 
                CommandType.Text, 
                new SqlParameter("@name", name), 
                new SqlParameter("@value", value)
            );
        }
    }
}
