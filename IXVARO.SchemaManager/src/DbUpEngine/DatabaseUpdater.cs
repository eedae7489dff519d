/*
 * Collects DbUp script collections to run and to mark as already run, then applies both against
 * one database with a shared journal table. Callers queue collections through QueueToExecute and
 * MarkAsExecuted, then call ApplyUpdates, which ensures the journal table, records the marked
 * scripts without running them, and runs the queued ones, each pass through a freshly built DbUp
 * engine. The class also serves as DbUp's upgrade log, forwarding its messages to the application
 * log.
 */
using DbUp;
using DbUp.Builder;
using DbUp.Engine;
using DbUp.Engine.Output;
using VELMELIA.GenUtils.Sql;
using VELMELIA.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.SchemaManager.DbUpEngine;

internal class DatabaseUpdater : IUpgradeLog
{
    private readonly ICollection<ScriptCollection> collectionsToExecute = new List<ScriptCollection>();
    private readonly ICollection<ScriptCollection> collectionsToMarkAsExecuted = new List<ScriptCollection>();
    private readonly string journalName;
    private readonly string schemaName;

    public DatabaseUpdater(DbConnector connector, string journalName = "SchemaVersions", string schemaName = "dbo")
    {
        this.journalName = journalName;
        this.schemaName = schemaName;
        Connector = connector;
    }

    private DbConnector Connector { get; }

    public MigratorResult ApplyUpdates()
    {
        try
        {
            // Marking comes before execution so a script in both sets is already journaled when
            // the execution pass asks DbUp which scripts are pending.
            Journal.EnsureJournalTableExists(Connector, schemaName, journalName);
            var markAsExecutedResult = MarkCollectionsAsExecuted(collectionsToMarkAsExecuted);
            var executionResult = ExecuteScripts(collectionsToExecute);
            return new MigratorResult(executionResult, markAsExecutedResult);
        }
        catch (Exception ex)
        {
            Log.Critical($"Failure applying update, Exception: {ex.ToLogMessage()}");
            throw;
        }
    }

    public void MarkAsExecuted(ScriptCollection scriptCollection) { collectionsToMarkAsExecuted.Add(scriptCollection); }

    /// <summary>
    /// A collection already queued (by Equals) is not added twice; MarkAsExecuted has no such
    /// check.
    /// </summary>
    public void QueueToExecute(ScriptCollection scriptCollection)
    {
        if (collectionsToExecute.Contains(scriptCollection))
        {
            return;
        }

        collectionsToExecute.Add(scriptCollection);
    }

    /// DB-UP log
    public void LogError(string format, params object[] args) { Log.Error(format, args); }

    /// <summary>
    /// The message is formatted first and the exception's log text appended after it.
    /// </summary>
    public void LogError(Exception ex, string format, params object[] args) { Log.Error($"{string.Format(format, args)} {ex.ToLogMessage()}"); }

    public void LogInformation(string format, params object[] args) { Log.Info(format, args); }

    public void LogWarning(string format, params object[] args) { Log.Warning(format, args); }

    public void LogDebug(string format, params object[] args) { Log.Debug(format, args); }

    public void LogTrace(string format, params object[] args) { Log.Trace(format, args); }

    internal bool IsUpToDate(ScriptCollection scriptCollection, params ScriptCollection[] scriptCollections)
    {
        // The main collection is placed after the extra ones; the check runs silently and only
        // compares the combined scripts with the journal, running nothing.
        var toExecute = new CompositeScriptCollection(scriptCollections.Concat(new[] { scriptCollection }));

        var engine = CreateEngine(Connector, toExecute, NoLog);
        var upToDate = !engine.IsUpgradeRequired();
        return upToDate;
    }

    private UpgradeEngine CreateEngine(DbConnector connector, ScriptCollection scriptCollection,
        Action<UpgradeEngineBuilder> configure = null)
    {
        // Each script gets its own transaction, and the execution timeout is zero, which ADO.NET
        // treats as no command time limit.
        var engineBuilder = DeployChanges.To.SqlDatabase(connector.GenerateConnectionString()).JournalToSqlTable(schemaName, journalName)
            .WithScripts(scriptCollection).WithTransactionPerScript().WithExecutionTimeout(TimeSpan.Zero);
        engineBuilder.Configure(c => c.AddLog(this));
        // Registered after JournalToSqlTable, so it wraps that SQL table journal and lets scripts
        // opt out of being recorded.
        engineBuilder.Configure(c => c.Journal = new OptionalJournal(c.Journal));

        // The optional step runs last, so NoLog can clear the logger added just above.
        if (configure != null)
        {
            configure(engineBuilder);
        }

        return engineBuilder.Build();
    }


    private DatabaseUpgradeResult ExecuteScripts(IEnumerable<ScriptCollection> scriptCollections)
    {
        var toExecute = new CompositeScriptCollection(scriptCollections);
        var executionResults = CreateEngine(Connector, toExecute).PerformUpgrade();

        executionResults.ThrowIfError();
        return executionResults;
    }

    private DatabaseUpgradeResult MarkCollectionsAsExecuted(
        IEnumerable<ScriptCollection> scriptCollections)
    {
        var toMarkExecuted = new CompositeScriptCollection(scriptCollections);
        var executionResults = CreateEngine(Connector, toMarkExecuted, NoLog).MarkAsExecuted();

        executionResults.ThrowIfError();
        return executionResults;
    }

    private void NoLog(UpgradeEngineBuilder builder)
    {
        // DbUp's log is a set of loggers; drop the ones added before and log nowhere.
        builder.ResetConfiguredLoggers().LogToNowhere();
    }
}
