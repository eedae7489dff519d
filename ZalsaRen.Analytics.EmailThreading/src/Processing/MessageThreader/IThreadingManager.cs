/*
 * Declares handing out threading work units and releasing each with a success flag, plus total and
 * threaded item counts.
 */
namespace ZalsaRen.Analytics.EmailThreading.Processing.MessageThreader
{
    using ZalsaRen.Analytics.EmailThreading.Processing.MessageThreading;

    public interface IThreadingManager
    {
        #region functions

        ThreadingWorkUnit GetWorkUnit();

        void ReleaseWorkUnit(ThreadingWorkUnit work, bool success);

        #endregion functions

        #region properties

        int TotalItems { get; }

        int ItemsThreaded { get; }

        #endregion properties
    }
}
