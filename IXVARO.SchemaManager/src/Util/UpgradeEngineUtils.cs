/*
 * Finds the highest script number among script names by parsing each name with ResourceParser. One
 * overload takes scripts; the other combines a DbUp engine's executed and pending script names.
 */
using DbUp.Engine;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.SchemaManager.Util
{
    internal sealed class UpgradeEngineUtils
    {
        public static int GetMaxVersion(IEnumerable<SqlScript> scripts)
        {
            // Both overloads throw InvalidOperationException from Max when given no scripts.
            return scripts.Select(resource => ResourceParser.Parse(resource.Name))
                .Select(resource => resource.ScriptVersion)
                .Max();
        }

        public static int GetMaxVersion(UpgradeEngine upgradeEngine)
        {
            var executedScripts = upgradeEngine.GetExecutedScripts();
            var pendingScripts = upgradeEngine.GetScriptsToExecute().Select(s => s.Name);

            return executedScripts.Concat(pendingScripts)
                .Select(ResourceParser.Parse)
                .Select(resource => resource.ScriptVersion)
                .Max();
        }
    }
}
