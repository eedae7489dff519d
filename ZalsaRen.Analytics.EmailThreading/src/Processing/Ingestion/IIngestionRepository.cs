/*
 * Declares inserting one document with its parent id, batch number, file hash and an optional
 * Message.
 */
namespace ZalsaRen.Analytics.EmailThreading.Processing.Ingestion
{
    using ZalsaRen.Analytics.EmailThreading.Objects;

    public interface IIngestionRepository
    {
        #region functions

        void InsertDocument(string docid, string parentid, int batch, string fileHash, Message message = null);

        #endregion functions
    }
}
