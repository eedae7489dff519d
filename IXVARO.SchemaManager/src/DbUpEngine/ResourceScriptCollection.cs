/*
 * Supplies the .sql resources whose names start with a given path as DbUp scripts, sorted by
 * resource name.
 */
using DbUp.Engine;
using VELMELIA.GenUtils.Resources;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.SchemaManager.DbUpEngine;

internal class ResourceScriptCollection : ScriptCollection
{
    private readonly bool logScripts;
    private readonly string resourcePath;

    public ResourceScriptCollection(string resourcePath, bool logScripts = true)
    {
        this.resourcePath = resourcePath;
        this.logScripts = logScripts;
    }

    public override IEnumerable<SqlScript> GetScripts()
    {
        // Ordering by name sets run order, so a name ending 001.sql runs before one ending
        // 002.sql; logScripts becomes each script's ShouldJournal flag.
        return Resources.FromThisAssembly().WithExtension("sql")
                 .Where(r => r.Name.StartsWith(resourcePath))
                 .OrderBy(r => r.Name)
                 .Select(r => new OptionalJournalingSqlScript(r.Name, r.GetString(), logScripts));
    }
}
