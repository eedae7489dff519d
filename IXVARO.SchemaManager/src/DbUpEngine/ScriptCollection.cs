/*
 * Base for script sources given to DbUp; the connection manager is ignored, so subclasses list
 * scripts without touching the database.
 */
using DbUp.Engine;
using DbUp.Engine.Transactions;
using System.Collections.Generic;

namespace IXVARO.SchemaManager.DbUpEngine;

internal abstract class ScriptCollection : IScriptProvider
{
    public abstract IEnumerable<SqlScript> GetScripts();

    public IEnumerable<SqlScript> GetScripts(IConnectionManager connectionManager)
    {
        return GetScripts();
    }
}
