/*
 * Groups messages into threads and writes the threads to a new result set in the thread
 * repository. ThreadMessages(string) runs once: it closes result sets left failed, creates a new
 * set, then starts ParallelTaskCount long-running tasks. Each task pulls work units from the
 * threading manager until it gets none, finds a parent for each message, merges the parent-child
 * pairs into threads and inserts them. The new set is finished with a completed flag that is true
 * only when every task ended without an exception. ParallelTaskCount and ParentPostdateMargin must
 * be set before ThreadMessages, since their setters throw once execution starts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXVARO.Analytics.Common.Database;
using ZalsaRen.Analytics.EmailThreading.Objects;
using ZalsaRen.Analytics.EmailThreading.Processing.MessageThreader;


namespace ZalsaRen.Analytics.EmailThreading.Processing.MessageThreading
{

	public class MessageThreadingEngine : IMessageThreadingEngine, ICancelableEngine
	{
		private readonly IThreadRepository _threadRepository;
		private readonly IThreadingManager _manager;
		private readonly IParentFindingEngine _parentFinder;

		/// <summary>
		/// Each entry is one concurrent task pulling work units; the default is one per processor.
		/// </summary>
		private int _parallelTaskCount = Environment.ProcessorCount;
		/// <summary>
		/// A candidate parent may have been sent up to this long after the child; with zero, only
		/// messages sent no later than the child qualify.
		/// </summary>
		private TimeSpan _parentPostdateMargin = TimeSpan.FromHours(25);
		/// <summary>
		/// Set by ThreadMessages and checked by ThrowIfExecuted, so the engine runs once and its
		/// settings cannot change mid-run.
		/// </summary>
		private bool _executed;
		/// <summary>
		/// Id from CreateResultSet, shared by all tasks for inserts and by the final
		/// FinishResultSet call.
		/// </summary>
		private int _resultSet;
		/// <summary>
		/// Reset when a run starts and stamped onto every MessageThread that GetThreads creates.
		/// </summary>
		private DateTime _startTime = DateTime.Now;

		/// <exception cref="ArgumentOutOfRangeException"/>
		public int ParallelTaskCount
		{
			get { return _parallelTaskCount; }
			set
			{
				if (value <= 0) throw new ArgumentOutOfRangeException("value", "Value must be positive.");
				ThrowIfExecuted();
				_parallelTaskCount = value;
			}
		}

		/// <exception cref="ArgumentOutOfRangeException"/>
		public TimeSpan ParentPostdateMargin
		{
			get { return _parentPostdateMargin; }
			set
			{
				if (value < TimeSpan.Zero) throw new ArgumentOutOfRangeException("value", "Value must be positive.");
				ThrowIfExecuted();
				_parentPostdateMargin = value;
			}
		}

		/// <summary>
		/// Progress figures come straight from the manager, which hands out the work units.
		/// </summary>
		public int TotalItems
		{
			get { return _manager.TotalItems; }
		}

		public int ItemsThreaded
		{
			get { return _manager.ItemsThreaded;}
		}

		public bool IsCanceled { get; private set; }

		public CancellationToken CancelToken { get; set; }

		public MessageThreadingEngine(IThreadRepository threadRepository,
			IThreadingManager manager, IParentFindingEngine parentFinder)
		{
			if (threadRepository == null) throw new ArgumentNullException("threadRepository");
			if (manager == null) throw new ArgumentNullException("manager");
			if (parentFinder == null) throw new ArgumentNullException("parentFinder");
			_threadRepository = threadRepository;
			_manager = manager;
			_parentFinder = parentFinder;
		}

		/// <exception cref="OperationCanceledException"/>
		public void ThreadMessages(string resultSetName)
		{
			ThrowIfExecuted();
			// The flag is set before any repository call, so a run that fails part way still
			// cannot be started again.
			_executed = true;

			_startTime = DateTime.Now;
			// Earlier failed sets are closed before the new set is created.
			RemoveIncompleteThreadingResults();
			_resultSet = _threadRepository.CreateResultSet(resultSetName, _startTime);

			RunThreading();
		}

		/// <exception cref="OperationCanceledException"/>
		private void RunThreading()
		{
			var completed = false;

			try
			{
				var tasks = new Task[ParallelTaskCount];

				for (var i = 0; i < ParallelTaskCount; i++)
				{
					tasks[i] = StartThreadingLoopTask();
				}

				// Exceptions from the tasks surface here wrapped in an AggregateException, not
				// directly.
				Task.WaitAll(tasks);
				completed = true;
			}
			catch (OperationCanceledException) { IsCanceled = true; }
			catch (AggregateException ex)
			{
				AssertIsLicensed();

				// Cancellations inside the aggregate set IsCanceled and are absorbed; if any other
				// inner exception is present, Handle rethrows those in a new AggregateException.
				ex.Handle(x =>
				{
					if (!(x is OperationCanceledException)) return false;
					IsCanceled = true;
					return true;
				});
			}
			finally
			{
				// Runs on success, cancellation and failure, so the set is always finished;
				// completed stays false unless WaitAll returned normally.
				_threadRepository.FinishResultSet(_resultSet, completed);
			}
		}

		private void RemoveIncompleteThreadingResults()
		{
			// Ids are processed from highest to lowest.
			foreach (var failedResultsSet in _threadRepository.GetFailedResultSets().OrderByDescending(x => x))
			{
				// Clean up is implemented in the database and contains a call to clean up orphaned messages.
				// Calling cleanup on each failed set would be inefficient.  Pass in false for fast clean-up.  Cleanup
				// can be run later on for complete removal of failed sets.
				_threadRepository.FinishResultSet(failedResultsSet, false);
			}
		}

		private Task StartThreadingLoopTask()
		{
			// If the token is already canceled, the task is canceled without running the loop.
			return Task.Factory.StartNew(x => ThreadingLoop(), TaskCreationOptions.LongRunning, CancelToken);
			
		}

		/// <exception cref="OperationCanceledException"/>
		private void ThreadingLoop()
		{
			ThreadingWorkUnit workUnit = null;

			try
			{
				// The loop ends only when the manager returns null, so each task drains the shared
				// queue with the others.
				while ((workUnit = _manager.GetWorkUnit()) != null)
				{
					AssertIsLicensed();

					CancelToken.ThrowIfCancellationRequested();

					// An empty unit inserts nothing but is still released as successful.
					if (workUnit.Messages.Any())
					{
						var threads = ThreadMessages(workUnit.Messages);
						_threadRepository.InsertThreads(threads, _resultSet);
					}

					_manager.ReleaseWorkUnit(workUnit, true);
					// Cleared so the finally block does not release a finished unit a second time
					// as failed.
					workUnit = null;
				}
			}
			catch (SqlException ex)
			{
				// There is a small chance of deadlock occurring as work is removed from the queue.  In this case,
				// there's logic to recover by re-adding messages to the queue.  Avoid retrying within the threading
				// loop task.  Message contention is the likely cause of a deadlock.  A new task can be
				// started in place of this task.
				var sqlError = SqlExceptionHelper.Interpret(ex);
				// On timeout or deadlock the task ends normally and its current unit is released
				// as failed below; the other tasks keep draining the queue.
				if (sqlError == IXVARO.Analytics.Common.Database.SqlError.CommandTimeout || sqlError == IXVARO.Analytics.Common.Database.SqlError.TransactionDeadlocked) return;
				throw;
			}
			finally
			{
				// Reached with a unit still held only when an exception, cancellation included,
				// left it unfinished.
				if (workUnit != null)
				{
					_manager.ReleaseWorkUnit(workUnit, false);
				}
			}
		}

		/// <exception cref="LicenseException"/>
		private void AssertIsLicensed()
		{
			if (!Framework.LicenseKey.IsProcessingAllowed)
			{
				throw new LicenseException(typeof(MessageThreadingEngine));
			}
		}


		/// <summary>
		/// Calls to this method are removed unless DEBUG is defined.
		/// </summary>
		[Conditional("DEBUG")]
		private void AssertAllMessagesHaveThread(List<MessageThread> threads, Message[] messages)
		{
			var inputMessages = messages.OrderBy(x => x.Id);
			var outputMessages = threads.SelectMany(x => x.Messages).OrderBy(x => x.Id);

			if (!inputMessages.SequenceEqual(outputMessages))
			{
				Debugger.Break();
			}
			
		}

		/// <summary>
		/// Parents are resolved within the work unit only, then the parent-child pairs are folded
		/// into threads.
		/// </summary>
		private List<MessageThread> ThreadMessages(Message[] messages)
		{
			var relationships = FindRelationships(messages);
			return GetThreads(relationships);
		}

		[Conditional("DEBUG")]
		private static void AssertNoAttachmentsInSet(Message[] messages)
		{
		}

		private IEnumerable<ParentChildRelationship> FindRelationships_old(Message[] messages)
		{
			var relationships = new List<ParentChildRelationship>();
			foreach (var currentMessage in messages)
			{
				var endDate = PostDate(currentMessage.Sent, ParentPostdateMargin);
				var candidateParents = messages.Where(m => m.Sent <= endDate && !m.Equals(currentMessage));
				
				var parent = _parentFinder.FindParent(currentMessage, candidateParents);

				if (parent != null)
				{
					Trace.WriteLine(String.Format(" ParentId of {0} is {1}", currentMessage.GroupID, parent.GroupID));

					relationships.Add(new ParentChildRelationship(parent, currentMessage));

				}
				else 
				{
					relationships.Add(new ParentChildRelationship(currentMessage, currentMessage));
				}
				
			}
			return relationships;
		}

		/// <summary>
		/// Yields lazily, one pair per input message; a message with no parent is paired with
		/// itself and becomes a thread root.
		/// </summary>
		private IEnumerable<ParentChildRelationship> FindRelationships(Message[] messages)
		{
			var parentLookup = FindParents(messages);

			foreach(var child in messages)
			{
				Message parent;
				if (!parentLookup.TryGetValue(child, out parent))
				{
					parent = child;
				}

				yield return new ParentChildRelationship(parent, child );
			}
		}

		/// <summary>
		/// Scans every other message for each message, so the work grows with the square of the
		/// unit size. Dictionary.Add throws on a repeated key, so the array must not hold two
		/// messages that are equal.
		/// </summary>
		private Dictionary<Message, Message> FindParents(Message[] messages)
		{
			var parents = new Dictionary<Message, Message>();

			foreach (var currentMessage in messages)
			{
				var endDate = PostDate(currentMessage.Sent, ParentPostdateMargin);
				var candidateParents = messages.Where(m => m.Sent <= endDate && !m.Equals(currentMessage));

				var parent = _parentFinder.FindParent(currentMessage, candidateParents);

				if (parent != null)
				{
					parents.Add(currentMessage, parent);
				}

			}
			return parents;
		}


		/// <summary>
		/// Clamps instead of overflowing: a Sent of DateTime.MaxValue minus one hour with a 25-hour
		/// window gives MaxValue, while 10:00 plus 25 hours gives 11:00 the next day.
		/// </summary>
		private static DateTime PostDate(DateTime date, TimeSpan postdateWindow)
		{
			if (date >= DateTime.MaxValue - postdateWindow) return DateTime.MaxValue;
			return date + postdateWindow;
		}

		/// <summary>
		/// Each message maps to the thread that currently holds it, and merged threads are
		/// re-pointed so related pairs end up in one thread.
		/// </summary>
		private List<MessageThread> GetThreads(IEnumerable<ParentChildRelationship> relationships)
		{
			var threadLookup = new Dictionary<Message, MessageThread>();

			foreach (var relationship in relationships)
			{
				MessageThread parentThread;
				threadLookup.TryGetValue(relationship.Parent, out parentThread);

				MessageThread childThread;
				threadLookup.TryGetValue(relationship.Child, out childThread);

				MessageThread thread;
				// Merge is called when the two sides differ, including when only one side already
				// has a thread; a new thread is made only when neither does.
				if (parentThread != childThread)
				{
					thread = MessageThread.Merge(parentThread, childThread);
				}
				else if (parentThread == null)
				{
					thread = new MessageThread(_startTime);
				}
				else
				{
					thread = parentThread;
				}

				thread.Add(relationship);

				// Every message of a merged thread is re-pointed so later lookups find the
				// combined thread.
				foreach (var message in thread.Messages) threadLookup[message] = thread;
			}

			// Many messages point to the same thread, so Distinct leaves one entry per thread.
			return threadLookup.Values.Distinct().ToList();
		}

		private void ThrowIfExecuted()
		{
			if (_executed) throw new InvalidOperationException("Operation cannot be performed after execution begins.");
		}
	}


}
