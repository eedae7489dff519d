namespace CallaRo.Core.Interfaces.ProgressReporting
{
    using System;

    /// <summary>
    /// Forwards a job's step, item and statistics streams to the caller's progress handler until disposed.
    /// </summary>
    internal interface IProgressAggregator : IDisposable
    {
    }
}

namespace CallaRo.Core.Interfaces.Utility.Policies
{
    using System.Net.Http;
    using CallaRo.Core.Interfaces.Utility;

    /// <summary>
    /// Hands out the retry policy for transient HTTP errors (5xx, 408, 429, service unavailable).
    /// </summary>
    internal interface ITransientHttpErrorPolicyProvider : IPolicyProvider<HttpResponseMessage>
    {
    }

    /// <summary>
    /// Hands out the retry policy for requests that timed out.
    /// </summary>
    internal interface ITimeoutRetryPolicyProvider : IPolicyProvider<HttpResponseMessage>
    {
    }
}
