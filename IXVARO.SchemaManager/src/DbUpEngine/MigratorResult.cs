/*
 * Pairs the DbUp results of the execution pass and the mark-as-executed pass from one ApplyUpdates
 * call.
 */
using DbUp.Engine;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.SchemaManager.DbUpEngine;

internal class MigratorResult
{
    public MigratorResult(DatabaseUpgradeResult executionResult, DatabaseUpgradeResult markAsExecutedResult)
    {
        ExecutionResult = executionResult;
        MarkAsExecutedResult = markAsExecutedResult;
    }

    public DatabaseUpgradeResult ExecutionResult { get; }
    public DatabaseUpgradeResult MarkAsExecutedResult { get; }

    internal IEnumerable<SqlScript> AllScripts()
    {
        // Lists executed scripts first, then the marked ones, without removing names found in
        // both.
        return ExecutionResult.Scripts.Concat(MarkAsExecutedResult.Scripts);
    }
}
