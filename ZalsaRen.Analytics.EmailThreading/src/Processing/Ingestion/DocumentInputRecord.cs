/*
 * Holds one input document's identifier, parent identifier, conversation index, text and file hash
 * as read-only values, exposed through IDocumentInfo.
 */
using System;

namespace ZalsaRen.Analytics.EmailThreading.Processing.Ingestion
{
    class DocumentInputRecord : IDocumentInfo
    {
        private readonly string _docId;
        private readonly string _parentId;
        private readonly string _conversationIndex;
        private readonly string _text;
        private readonly string _fileHash;

        public DocumentInputRecord(string docId, string parentId, string conversationIndex, string text, string fileHash)
        {
            // Only the document identifier is required; the parent identifier, conversation index,
            // text and hash may be null and are stored exactly as passed.
            if (docId == null) throw new ArgumentNullException(nameof(docId));
            _docId = docId;
            _parentId = parentId;
            _conversationIndex = conversationIndex;
            _text = text;
            _fileHash = fileHash;
        }

        public string DocId { get { return _docId; } }

        public string Text { get { return _text; } }

        public string ConversationIndex { get { return _conversationIndex; } }

        public string ParentId { get { return _parentId; } }

        public string FileHash { get { return _fileHash; } }
    }
}
