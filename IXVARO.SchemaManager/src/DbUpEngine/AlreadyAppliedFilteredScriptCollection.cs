/*
 * Wraps another script collection and passes through only scripts whose parsed script version is
 * at or below a given schema version, logging each one as already applied.
 */
using DbUp.Engine;
using System.Collections.Generic;
using System.Linq;
using VELMELIA.Logging;

namespace IXVARO.SchemaManager.DbUpEngine
{
    internal class AlreadyAppliedFilteredScriptCollection : ScriptCollection
    {
        private readonly int fromSchemaVersion;
        private readonly ScriptCollection scriptCollection;

        public AlreadyAppliedFilteredScriptCollection(ScriptCollection scriptCollection, int fromSchemaVersion)
        {
            this.scriptCollection = scriptCollection;
            this.fromSchemaVersion = fromSchemaVersion;
        }

        public override IEnumerable<SqlScript> GetScripts()
        {
            return scriptCollection.GetScripts()
                .Where(IsMigrationAlreadyApplied);
        }

        private bool IsMigrationAlreadyApplied(SqlScript script)
        {
            var sc = ResourceParser.Parse(script.Name);
            // The bound is inclusive: with fromSchemaVersion 26, scripts numbered 25 and 26 pass
            // and 27 does not. The filter is lazy, so the logging repeats on each enumeration.
            var isAlreadyApplied = sc.ScriptVersion <= fromSchemaVersion;
            if (isAlreadyApplied)
            {
                Log.Info($"Script is already applied: {sc.ScriptName}");
            }

            return isAlreadyApplied;
        }
    }
}
