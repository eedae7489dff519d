/*
 * Wraps the library's connection test result and exposes its connect flag, connection exception
 * and database-exists flag, each read from the wrapped object on every access.
 */
using VELMELIA.GenUtils.Sql;
using System;

namespace IXVARO.SchemaManager.Database;

internal sealed class ConnectionTestResult
{
    private readonly DbConnectionTestResult connectionTestResult;

    public ConnectionTestResult(DbConnectionTestResult connectionTestResult)
    {
        this.connectionTestResult = connectionTestResult;
    }

    public bool CanConnect => connectionTestResult.CanConnect;

    public Exception ConnectionException => connectionTestResult.ConnectionException;

    public bool DatabaseExists => connectionTestResult.DatabaseExists;
}
