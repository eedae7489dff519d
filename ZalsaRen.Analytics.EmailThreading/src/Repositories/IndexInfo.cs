/*
 * Immutable per-document threading record that ExportRepository.GetIndexDataForDocument builds
 * from one result row. Every value is set in the constructor and exposed through read-only
 * properties.
 */
using System;

namespace ZalsaRen.Analytics.EmailThreading.Repositories
{
	public class IndexInfo
	{
		private readonly string _parentId;
		private readonly int _threadId;
		private readonly int _threadSize;
		/// <summary>
		/// Dotted form produced by the repository, such as "1.2", or "1.2.A3" for an attachment.
		/// </summary>
		private readonly string _threadIndex;
		private readonly int _threadSort;
		/// <summary>
		/// True when either the message flag or the attachment flag was set. _inclusiveReason names
		/// which one.
		/// </summary>
		private readonly bool _inclusiveness;
		private readonly string _inclusiveReason;
		private readonly DateTime _threadModificationDate;
		/// <summary>
		/// True exactly when the row carried an attachment number.
		/// </summary>
		private readonly bool _isAttachment;

		public IndexInfo(string parentId, int threadId, int threadSize, string threadIndex, int threadSort, bool inclusiveness, string inclusiveReason, DateTime threadModificationDate, bool isAttachment)
		{
			_parentId = parentId;
			_threadId = threadId;
			_threadSize = threadSize;
			_threadIndex = threadIndex;
			_threadSort = threadSort;
			_inclusiveness = inclusiveness;
			_inclusiveReason = inclusiveReason;
			_threadModificationDate = threadModificationDate;
			_isAttachment = isAttachment;
		}

		public string ParentId
		{
			get { return _parentId; }
		}

		public int ThreadId
		{
			get { return _threadId; }
		}

		public int ThreadSize
		{
			get { return _threadSize; }
		}

		public string ThreadIndex
		{
			get { return _threadIndex; }
		}

		public bool Inclusiveness
		{
			get { return _inclusiveness; }
		}

		public string InclusiveReason
		{
			get { return _inclusiveReason; }
		}

		public DateTime ThreadModificationDate
		{
			get { return _threadModificationDate; }
		}

		public bool IsAttachment
		{
			get { return _isAttachment; }
		}

		public int ThreadSort
		{
			get { return _threadSort; }
		}
	}
}
