/*
 * Decides from a status code and an exception whether to retry.
 */
using System;
using Microsoft.Azure.Storage;

namespace Relativity.TransferApi.Azure.Interfaces.Cloud
{
    internal interface IRetryChecker
    {
        bool ShouldRetry(int statusCode, Exception exception);
    }
}
