/*
 * Immutable result of parsing one document, passed through batching to the repository insert.
 * ConversationIndex holds the normalized upper-case hex value or null. Message may be null when
 * the parser returns none. The constructor checks none of its arguments.
 */
using ZalsaRen.Analytics.EmailThreading.Objects;

namespace ZalsaRen.Analytics.EmailThreading.Processing.Ingestion
{
	class IngestionRecord
	{
		private readonly string _docId;
		private readonly Message _message;
		private readonly string _conversationIndex;
		private readonly string _parentId;
		private readonly string _fileHash;

		public IngestionRecord(string docId, string parentId, string conversationIndex, Message message, string fileHash)
		{
			_docId = docId;
			_parentId = parentId;
			_conversationIndex = conversationIndex;
			_message = message;
			_fileHash = fileHash;
		}

		public string DocId
		{
			get { return _docId; }
		}

		public Message Message
		{
			get { return _message; }
		}

		public string ConversationIndex
		{
			get { return _conversationIndex; }
		}

		public string ParentId
		{
			get { return _parentId; }
		}

		public string FileHash
		{
			get { return _fileHash; }
		}
	}
}
