/*
 * Reads and writes named case properties, held as Name/Value rows with a LastMod timestamp in
 * CaseProperties. AddProperties reads the existing rows through GetAllProperties and inserts only
 * names not yet stored, in one multi-row statement. SetPropertyValue updates or inserts a single
 * name under locks. The getters map rows through ParseCaseProperty.
 */
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    internal sealed class CasePropertiesRepository : ICasePropertiesRepository
    {
        private readonly QueryExecutor Qex;

        internal CasePropertiesRepository(QueryExecutor qex)
        {
            Qex = qex;
        }

        public void AddProperties(ICollection<CaseProperty> propertiesToAdd)
        {
            // Names already stored are skipped, so existing values are never overwritten here.
            // Filtering is only against stored rows, so a name given twice in propertiesToAdd
            // produces two rows.
            ICollection<CaseProperty> currentProperties = GetAllProperties();
            ICollection<string> allCurrentPropertyNames = currentProperties.Select(x => x.Name).ToList();
            IEnumerable<CaseProperty> propertiesToActuallyAdd = propertiesToAdd.Where(x => !allCurrentPropertyNames.Contains(x.Name));

            // Every inserted row shares this one UTC timestamp parameter.
            NonQueryExecutor queryExecutor = Qex.ReturnsNothing()
                .AddDateTimeParameter("@lastMod", DateTime.UtcNow);

            int paramIndex = 0;
            var stringBuilder = new List<string>();
            foreach (var prop in propertiesToActuallyAdd)
            {
                // Indices start at 0, so three new properties give (@name0, @value0, ...),
                // (@name1, ...), (@name2, ...).
                var parameterName = $"{paramIndex}";
                var newLine = $"(@name{parameterName}, @value{parameterName}, @lastMod, 1, 0)";
                stringBuilder.Add(newLine);
                queryExecutor
                    .AddStringParameter($"@name{parameterName}", prop.Name)
                    .AddStringParameter($"@value{parameterName}", prop.Value);
                paramIndex++;
            }

            // When the input is empty or every name already exists, no statement runs.
            if (stringBuilder.Count == 0)
            {
                return;
            }

            // Rows are joined with a comma and a newline and placed after the VALUES header.
            string formattedQuery = string.Join("," + Environment.NewLine, stringBuilder);
            string injector = @"
INSERT INTO [dbo].[CaseProperties] 
([Name], [Value], [LastMod], [System], [Flags])
VALUES 
";

            string query = injector + formattedQuery;
            queryExecutor
                .WithText(query)
                .Execute();
        }

        public ICollection<CaseProperty> GetAllProperties()
        {
            return Qex.ReturnsCollection<CaseProperty>(r => ParseCaseProperty(r))
                .WithText("SELECT [Name], [Value], [LastMod] FROM [dbo].[CaseProperties]")
                .Execute();
        }

        public ICollection<CaseProperty> GetProperties(IEnumerable<string> propertyNames)
        {
            // Null or empty input returns an empty list without querying.
            if (propertyNames.IsNullOrEmpty())
            {
                return new List<CaseProperty>();
            }

            // The names go in as one list parameter joined on its Value column, so requested names
            // with no stored row simply yield nothing.
            return Qex.ReturnsCollection<CaseProperty>(r => ParseCaseProperty(r))
                .WithText(@"
SELECT cp.[Name], cp.[Value], cp.[LastMod] 
FROM [dbo].[CaseProperties] cp
INNER JOIN @propertyNames n ON n.[Value] = cp.[Name]
")
                .AddStringListParameter("@propertyNames", propertyNames, 4000)
                .Execute();
        }

        public string GetRawPropertyValue(string propertyName)
        {
            const string SQL = @"
SELECT [Value]
FROM [dbo].[CaseProperties]
WHERE [Name] = @propertyName
";
            return Qex.ReturnsScalar<string>()
                .WithText(SQL)
                .AddStringParameter("@propertyName", propertyName)
                .Execute();
        }

        public void SetPropertyValue(string propertyName, string propertyValue)
        {
            // Upsert: UPDLOCK with SERIALIZABLE holds the key range from the UPDATE until commit,
            // so a concurrent call cannot insert the same name between the zero-row check and the
            // INSERT. The insert branch sets only Name and Value.
            const string SQL = @"
BEGIN TRANSACTION;

UPDATE [dbo].[CaseProperties] WITH (UPDLOCK, SERIALIZABLE) 
SET [Value] = @propertyValue, [LastMod] = @updatedDate
WHERE [Name] = @propertyName;
 
IF @@ROWCOUNT = 0
BEGIN
  INSERT [dbo].[CaseProperties]([Name], [Value]) VALUES(@propertyName, @propertyValue);
END
 
COMMIT TRANSACTION;
";
            Qex.ReturnsNothing()
                .WithText(SQL)
                .AddStringParameter("@propertyName", propertyName)
                .AddStringParameter("@propertyValue", propertyValue)
                .AddDateTimeParameter("@updatedDate", DateTime.UtcNow)
                .Execute();
        }

        /// <summary>
        /// Shared by both collection getters, whose SELECTs must return Name, Value and LastMod.
        /// </summary>
        private static CaseProperty ParseCaseProperty(DbDataReader r) => new CaseProperty
        {
            Name = r.GetString("Name"),
            Value = r.GetString("Value"),
            LastMod = r.GetDateTime("LastMod")
        };
    }
}
