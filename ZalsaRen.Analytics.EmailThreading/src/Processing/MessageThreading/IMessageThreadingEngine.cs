/*
 * Declares a cancelable engine that threads messages into a named result set and reports total and
 * threaded item counts.
 */
namespace ZalsaRen.Analytics.EmailThreading.Processing.MessageThreading
{
    using System;

    using ZalsaRen.Analytics.EmailThreading.Processing;

    public interface IMessageThreadingEngine : ICancelableEngine
    {
        #region functions

        void ThreadMessages(String resultSetName);

        #endregion functions

        #region properties

        int TotalItems { get; }

        int ItemsThreaded { get; }

        #endregion properties
    }
}
