/*
 * Adapts threading input to the library's IDocumentInfo, turning the inventory id and family id
 * into strings for DocId and ParentId and keeping the other values as given.
 */
using ZalsaRen.Analytics.EmailThreading.Processing;

namespace IXVARO.Eda.Analytics
{
    public class ThreadingDocumentInfo : IDocumentInfo
    {
        public ThreadingDocumentInfo(int inventoryId, int familyPid, string converstationIndex, string fileHash, string text)
        {
            // Example: inventoryId 42 gives DocId "42".
            DocId = inventoryId.ToString();
            ParentId = familyPid.ToString();
            ConversationIndex = converstationIndex;
            FileHash = fileHash;
            Text = text;
        }

        public string DocId { get; private set; }

        public string Text { get; private set; }

        public string ConversationIndex { get; private set; }

        public string ParentId { get; private set; }

        public string FileHash { get; private set; }
    }
}
