/*
 * Declares a cancelable engine that runs DedupeMessages and reports total and deduplicated item
 * counts as floats.
 */
namespace ZalsaRen.Analytics.EmailThreading.Processing.Deduplicating
{
    using ZalsaRen.Analytics.EmailThreading.Processing;

    public interface IMessageDeduplicationEngine : ICancelableEngine
    {
        #region functions

        void DedupeMessages();
        #endregion functions

        #region properties

        float TotalItems { get; }
        float ItemsDeduped { get; }

        #endregion properties
    }
}
