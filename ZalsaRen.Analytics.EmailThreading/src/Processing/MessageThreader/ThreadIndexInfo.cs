/*
 * Immutable record tying a message id to its parent id, its date and an inclusive flag. All values
 * are stored exactly as given, with no checks.
 */
using System;

namespace ZalsaRen.Analytics.EmailThreading.Processing.MessageThreader
{
	public class ThreadIndexInfo
	{
		public ThreadIndexInfo(int messageId, int parentId, DateTime messageDate, bool isInclusive)
		{
			_messageId = messageId;
			_parentId = parentId;
			_messageDate = messageDate;
			_isInclusive = isInclusive;
		}

		public bool IsInclusive
		{
			get
			{
				return _isInclusive;
			}
		}

		public DateTime MessageDate
		{
			get
			{
				return _messageDate;
			}
		}

		public int ParentId
		{
			get
			{
				return _parentId;
			}
		}

		public int MessageId
		{
			get
			{
				return _messageId;
			}
		}

		private readonly int _messageId;
		private readonly int _parentId;
		private readonly DateTime _messageDate;
		private readonly bool _isInclusive;
	}
}
