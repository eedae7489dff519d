/*
 * Wraps a DbUp journal, passing reads and table setup straight through but recording an executed
 * script only when it allows journaling.
 */
using DbUp.Engine;
using System;
using System.Data;

namespace IXVARO.SchemaManager.DbUpEngine;

internal class OptionalJournal : IJournal
{
    private readonly IJournal journal;

    public OptionalJournal(IJournal journal) { this.journal = journal; }

    public void EnsureTableExistsAndIsLatestVersion(Func<IDbCommand> dbCommandFactory)
    {
        journal.EnsureTableExistsAndIsLatestVersion(dbCommandFactory);
    }

    public string[] GetExecutedScripts()
    {
        return journal.GetExecutedScripts();
    }

    public void StoreExecutedScript(SqlScript script, Func<IDbCommand> dbCommandFactory)
    {
        // An OptionalJournalingSqlScript with ShouldJournal false is never stored, so the next
        // engine still sees it as pending; every other script is stored.
        if (script is OptionalJournalingSqlScript optionalJournalingSqlScript)
        {
            if (optionalJournalingSqlScript.ShouldJournal)
            {
                journal.StoreExecutedScript(script, dbCommandFactory);
            }
        }
        else
        {
            journal.StoreExecutedScript(script, dbCommandFactory);
        }
    }
}
