using System;

using VELMELIA.WorkflowEngine.Repository;

namespace VELMELIA.WorkflowEngine.Api;

/// <summary>
/// The outcome of checking that the workflow repository can be reached and exists.
/// </summary>
public sealed class RepositoryTestResult
{
    internal RepositoryTestResult(RepositoryConnectionTestResult connectionTestResult)
    {
        this.CanConnect = connectionTestResult.CanConnect;
        this.RepositoryExists = connectionTestResult.RepositoryExists;
        this.ErrorMessage = connectionTestResult.ErrorMessage;
        this.ConnectionException = connectionTestResult.ConnectionException;
    }

    public bool CanConnect { get; }

    public Exception ConnectionException { get; }

    public string ErrorMessage { get; }

    public bool RepositoryExists { get; }
}
