/*
 * A DbUp script carrying a flag that tells OptionalJournal whether to record it after it runs.
 */
using DbUp.Engine;

namespace IXVARO.SchemaManager.DbUpEngine;

internal class OptionalJournalingSqlScript : SqlScript
{
    public OptionalJournalingSqlScript(string name, string contents, bool shouldJournal) : base(name, contents)
    {
        ShouldJournal = shouldJournal;
    }

    public OptionalJournalingSqlScript(string name, string contents, SqlScriptOptions sqlScriptOptions,
        bool shouldJournal) : base(name, contents, sqlScriptOptions)
    {
        ShouldJournal = shouldJournal;
    }

    public bool ShouldJournal { get; }

    internal static bool IsJournalable(SqlScript script)
    {
        // True for any plain SqlScript and for an OptionalJournalingSqlScript whose ShouldJournal
        // is set, the same rule OptionalJournal uses.
        return !(script is OptionalJournalingSqlScript optionalJournalingSqlScript)
               || optionalJournalingSqlScript.ShouldJournal;
    }
}
