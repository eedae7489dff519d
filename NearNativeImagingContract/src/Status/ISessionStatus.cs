/*
 * Adds error count, page throughput and estimated seconds remaining to a session's stored and
 * creation fields.
 */
using NearNativeImagingContract.DataObjects;

namespace NearNativeImagingContract.Status
{
    public interface ISessionStatus : IImagingSession, INewImagingSession
    {
        int Errors { get; }

        double PageThroughput { get; }

        double TimeRemainingInSeconds { get; }
    }
}
