/*
 * Declares the cancellation members shared by engines: a settable CancellationToken and a canceled
 * flag.
 */
namespace ZalsaRen.Analytics.EmailThreading.Processing
{
    using System.Threading;

    public interface ICancelableEngine
    {
        #region properties

        bool IsCanceled { get; }

        CancellationToken CancelToken { get; set; }

        #endregion properties
    }
}
