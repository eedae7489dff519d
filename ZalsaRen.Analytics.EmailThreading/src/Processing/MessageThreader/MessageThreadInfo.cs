/*
 * Immutable record of a message's thread placement: thread id, parent id, inclusiveness, thread
 * index, thread size and the thread's modification date. Only threadIndex is checked for null.
 * parentId may be null, and the numbers and date are stored without range checks.
 */
using System;

namespace ZalsaRen.Analytics.EmailThreading.Processing.MessageThreader
{
	public class MessageThreadInfo
	{
		public MessageThreadInfo(int threadId, string parentId, Inclusiveness inclusiveness, string threadIndex, int threadSize, DateTime threadModificationDate)
		{
			if (threadIndex == null)
			{
				throw new ArgumentNullException("threadIndex");
			}
			_threadId = threadId;
			_parentId = parentId;
			_inclusiveness = inclusiveness;
			_threadIndex = threadIndex;
			_threadSize = threadSize;
			_threadModificationDate = threadModificationDate;
		}

		public DateTime ThreadModificationDate
		{
			get
			{
				return _threadModificationDate;
			}
		}

		public string ThreadIndex
		{
			get
			{
				return _threadIndex;
			}
		}

		public Inclusiveness Inclusiveness
		{
			get
			{
				return _inclusiveness;
			}
		}

		public int ThreadId
		{
			get
			{
				return _threadId;
			}
		}

		public int ThreadSize
		{
			get
			{
				return _threadSize;
			}
		}

		public string ParentId
		{
			get
			{
				return _parentId;
			}
		}

		private readonly int _threadId;
		private readonly string _parentId;
		private readonly Inclusiveness _inclusiveness;
		private readonly string _threadIndex;
		private readonly int _threadSize;
		private readonly DateTime _threadModificationDate;
	}
}
