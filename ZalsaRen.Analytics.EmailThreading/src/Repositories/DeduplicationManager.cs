/*
 * Hands out deduplication work to concurrent callers, one subject at a time. The first request
 * fills a queue from the repository's subjects with undeduplicated messages. Each GetWorkUnit then
 * dequeues a subject, loads its messages and tracks the unit until ReleaseWorkUnit. A failed
 * release puts the unit back on the queue, and a successful one increments ItemsDeduped.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ZalsaRen.Analytics.EmailThreading.Processing.Deduplicating;
using ZalsaRen.Analytics.EmailThreading.Processing.MessageThreading;

namespace ZalsaRen.Analytics.EmailThreading.Repositories
{
	public class DeduplicationManager : IDeduplicationManager
	{
		private readonly IMessageRepository _messageRepository;

		private bool _initialized;

		public DeduplicationManager(IMessageRepository messageRepository)
		{
			if (messageRepository == null)
			{
				throw new ArgumentNullException("messageRepository");
			}

			_messageRepository = messageRepository;
		}

		/// <summary>
		/// Stays zero until the first GetWorkUnit call fills the queue. Requeued failures do not
		/// add to it.
		/// </summary>
		private int _totalItems;
		public int TotalItems
		{
			get { return _totalItems; }
		}

		private int _itemsDeduped;
		public int ItemsDeduped
		{
			get { return _itemsDeduped; }
		}

		private readonly Queue<string> _toDoList = new Queue<string>();

		private readonly List<DeduplicationWorkUnit> _workingList = new List<DeduplicationWorkUnit>();

		public DeduplicationWorkUnit GetWorkUnit()
		{
			var subject = GetFreshSubject();

			if (subject == null)
			{
				return null;
			}

			// The message load runs outside both locks, so other callers can dequeue while it
			// runs.
			var work = new DeduplicationWorkUnit(subject, _messageRepository.GetMessagesForSubject(subject));

			lock (_workingList)
			{
				_workingList.Add(work);
			}

			return work;
		}

		private string GetFreshSubject()
		{
			// InitializeIfNecessary runs inside this lock, so the queue is filled only once even
			// when several threads make their first request together.
			lock (_toDoList)
			{
				InitializeIfNecessary();

				// A null result can be temporary, because a unit that is still out may fail and be
				// requeued afterwards.
				if (_toDoList.Count == 0)
				{
					return null;
				}

				return _toDoList.Dequeue();
			}
		}

		private void InitializeIfNecessary()
		{
			if (_initialized)
			{
				return;
			}

			GenerateToDoList();
			_initialized = true;
		}

		private void GenerateToDoList()
		{
			foreach (var subject in _messageRepository.GetSubjectsWithUndedupedMessages())
			{
				_toDoList.Enqueue(subject);
			}

			_totalItems = _toDoList.Count;
		}

		public void ReleaseWorkUnit(DeduplicationWorkUnit work, bool success)
		{
			if (success)
			{
				// Uses Interlocked because releases may come from several threads without a shared
				// lock.
				Interlocked.Increment(ref _itemsDeduped);
			}
			else
			{
				lock (_toDoList)
				{
					// Requeues the unit by its Id. On the next hand-out that Id goes back through
					// GetMessagesForSubject.
					_toDoList.Enqueue(work.Id);
				}
			}

			lock( _workingList )
			{
				_workingList.Remove( work );
			}
		}
	}
}
