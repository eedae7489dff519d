namespace IXVARO.Analytics.Common.Database
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using IXVARO.Analytics.Common.ResourceManagement;

    /// <summary>
    /// Used to storea  a collection of SQL stored procedure scripts.
    /// </summary>
    public class StoredProcedureCollection : ScriptCollection
    {
        /// <summary>
        /// Registers a collection of SQL scripts representing stored procedures or functions.
        /// This will ensure that each script has a preceding batch that makes sure the appropriate
        /// stored procedure/function with the appropriate name exists.
        /// </summary>
        /// <param name="scripts">The scripts to register.</param>
        public override void Register(IEnumerable<SqlScript> scripts)
        {
            // Lazy; a script that does not match the expected pattern throws during enumeration,
            // not here.
            scripts = scripts.Select(s => InsertCreateCommand(s));
            base.Register(scripts);
        }

        private static SqlScript InsertCreateCommand(SqlScript sqlScript)
        {
            string createScript = GenerateCreationScript(sqlScript);
            // GO separates the batches, so the stub creation runs before the script's ALTER, which
            // must be the first statement in its own batch.
            return new SqlScript(sqlScript.Name, createScript + Environment.NewLine + "GO" + Environment.NewLine + sqlScript.Sql);
        }

        private static string GenerateCreationScript(SqlScript sqlScript)
        {
            // use the SQL statement to get the object name
            var names = GetScriptName(sqlScript);

            string createCommand;
            // For procedures a placeholder is created if missing so that ALTER PROCEDURE always
            // succeeds; for functions an existing scalar one is dropped so that CREATE FUNCTION
            // can run.
            if (names.Item3)
            {
                createCommand = "IF NOT EXISTS ("
                        + "  SELECT * FROM sys.objects " +
                        "  WHERE type = 'P' " +
                        "    AND name = '{1}'" +
                        "    AND schema_id = SCHEMA_ID('{0}')) " +
                        "EXEC ('CREATE PROCEDURE {0}.{1} AS SELECT 1')";

            }
            else
            {
                createCommand = "IF EXISTS ("
                        + "  SELECT * FROM sys.objects" +
                        "  WHERE type = 'FN' " +
                        "    AND name = '{1}'" +
                        "    AND schema_id = SCHEMA_ID('{0}')) " +
                        "EXEC ('DROP FUNCTION {0}.{1}');";
            }

            // The names come from \w captures only, so they contain no quotes to break the
            // generated SQL.
            return string.Format(createCommand, names.Item1, names.Item2);
        }

        private static Tuple<string, string, bool> GetScriptName(SqlScript sqlScript)
        {
            // Only the first match anywhere in the script counts, and procedures are checked
            // before functions.
            var storedProcNameRegex = new Regex(@"ALTER PROCEDURE \[?([\w_]+)\]?\.\[?([\w_]+)\]?", RegexOptions.IgnoreCase);
            var match = storedProcNameRegex.Match(sqlScript.Sql);
            if (match.Success)
            {
                return Tuple.Create(match.Groups[1].Value, match.Groups[2].Value, true);
            }

            var functionNameRegex = new Regex(@"CREATE FUNCTION \[?([\w_]+)\]?\.\[?([\w_]+)\]?", RegexOptions.IgnoreCase);
            match = functionNameRegex.Match(sqlScript.Sql);
            if (match.Success)
            {
                return Tuple.Create(match.Groups[1].Value, match.Groups[2].Value, false);
            }

            // Only two-part names are recognised; a name without a schema makes the script fail
            // here.
            throw new ArgumentException("First line of procedure must look like \"(ALTER PROCEDURE | CREATE FUNCTION) [schema_name].[procedure_name]\"");
        }
    }
}
