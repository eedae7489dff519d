/*
 * Immutable holder for one document's threading input: inventory id, family id, conversation
 * index, file hash and text, built by ThreadingContentRetriever and read only through getters.
 */
namespace IXVARO.Eda.Analytics
{
    internal class ThreadingContentRecord
    {
        private readonly int _inventoryId;
        private readonly int _familyPid;
        private readonly string _conversationIndex;
        private readonly string _fileHash;
        private readonly string _content;

        /// <summary>
        /// Values are stored as given with no checks, so ConversationIndex is null when the source
        /// item has no email.
        /// </summary>
        public ThreadingContentRecord(int inventoryId, int familyPid, string conversationIndex, string fileHash, string content)
        {
            _inventoryId = inventoryId;
            _familyPid = familyPid;
            _conversationIndex = conversationIndex;
            _fileHash = fileHash;
            _content = content;
        }

        public int InventoryId => _inventoryId;

        public int FamilyPid => _familyPid;

        public string ConversationIndex => _conversationIndex;

        public string FileHash => _fileHash;

        public string Content => _content;
    }
}
