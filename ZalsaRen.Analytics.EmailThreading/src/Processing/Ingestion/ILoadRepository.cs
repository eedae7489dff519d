/*
 * Declares creating a named load that returns an id, and completing it.
 */
namespace ZalsaRen.Analytics.EmailThreading.Processing.Ingestion
{
    public interface ILoadRepository
    {
        #region functions

        int CreateLoad(string loadName);

        void CompleteLoad(int loadId);

        #endregion functions
    }
}
