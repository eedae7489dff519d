using System.Runtime.Caching;

namespace ZalsaRen.Analytics.EmailThreading.Objects
{
    /// <summary>
    /// Represents non-time-based metadata about a original or threaded message.
    /// </summary>
    class DocumentRecord
    {
        /// <summary>
        /// Holds only an identity and a batch number; time data is kept elsewhere.
        /// </summary>
        public readonly string DocId;
        public readonly int Batch;

        public DocumentRecord(string docId, int batch)
        {
            DocId = docId;
            Batch = batch;
        }
    }
}
