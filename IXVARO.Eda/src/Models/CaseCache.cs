using System;
using System.Globalization;
using Microsoft.Data.SqlClient;

namespace IXVARO.Eda.Models
{
    /// <summary>
    /// Named values kept in the case database's [dbo].[CaseCacheItems] table (Name, Value, LastMod),
    /// the rows the filter totals are written to. A name with no row, or a value that does not
    /// parse, reads as the default.
    /// </summary>
    public class CaseCache
    {
        private readonly IEdaCase _edaCase;

        public CaseCache(IEdaCase edaCase)
        {
            _edaCase = edaCase;
        }

        public int GetIntValue(string name, int defaultValue = 0)
        {
            // A missing row or NULL value fails to parse and yields defaultValue. So does an
            // out-of-range number, such as 3000000000 for int.
            return int.TryParse(GetValue(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
        }

        public long GetLongValue(string name, long defaultValue = 0)
        {
            return long.TryParse(GetValue(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
        }

        public double GetDoubleValue(string name, double defaultValue = 0)
        {
            // NumberStyles.Float accepts a decimal point and an exponent, so "1.5E3" reads as
            // 1500; thousands separators make the parse fail.
            return double.TryParse(GetValue(name), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
        }

        public void SetValue(string name, object value)
        {
            const string upsert = @"UPDATE [dbo].[CaseCacheItems] SET [Value] = @value, [LastMod] = GETUTCDATE() WHERE [Name] = @name;
IF @@ROWCOUNT = 0 INSERT INTO [dbo].[CaseCacheItems] ([Name], [Value], [LastMod]) VALUES (@name, @value, GETUTCDATE());";
            using (var connection = new SqlConnection(ConnectionString))
            using (var command = new SqlCommand(upsert, connection))
            {
                command.Parameters.AddWithValue("@name", name);
                // Invariant culture here matches the invariant parse in the getters, so 1.5 is
                // stored as "1.5" whatever the thread culture.
                command.Parameters.AddWithValue("@value", Convert.ToString(value, CultureInfo.InvariantCulture) ?? (object)DBNull.Value);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        private string GetValue(string name)
        {
            // The CAST makes ExecuteScalar return a string whatever the column type. A missing row
            // gives null and a NULL value gives DBNull, and "as string" turns both into null.
            const string select = "SELECT CAST([Value] AS NVARCHAR(MAX)) FROM [dbo].[CaseCacheItems] WHERE [Name] = @name";
            using (var connection = new SqlConnection(ConnectionString))
            using (var command = new SqlCommand(select, connection))
            {
                command.Parameters.AddWithValue("@name", name);
                connection.Open();
                return command.ExecuteScalar() as string;
            }
        }

        private string ConnectionString => _edaCase.Connector.GenerateConnectionString(false, 5);
    }
}
