namespace Relativity.TransferApi.Core.Enumeration.Enumerators
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Threading;
	using Core.Extensions;
	using Core.Logging;
	using Helpers;
	using Interfaces.Enumeration;
	using Interfaces.Enumeration.Enumerators;
	using Relativity.TransferApi.Interfaces.Exceptions;
	using Native;
	using Polly;
	using Properties;
	using Serilog;

	/// <inheritdoc cref="IEnumerator{T}"/>
	internal sealed class LinuxNodeEnumerator : IEnumerator<Relativity.DataTransfer.Nodes.INode>
	{
		/// <summary>
		/// Yields the node's children; an empty directory yields itself once, and a file that
		/// cannot be opened as a directory yields nothing.
		/// </summary>
		private readonly Relativity.DataTransfer.Nodes.INode _selfNode;
		private readonly INozallaNorry _nozallaNorry;
		private readonly IDirectoryEnumeratorGetter _directoryEnumeratorGetter;
		private readonly ISyncPolicy _enumerationRetryPolicy;
		private readonly ILogger _logger;
		private readonly CancellationToken _token;
		private readonly bool _followDirectorySymlinks;
		private IEnumerator<string> _currentEnumeration;
		private bool _enumerationExecuted;
		private bool _stopEnumerationOnNext;
		/// <summary>
		/// Stays true until a child is returned, so a directory with no children is reported as
		/// itself.
		/// </summary>
		private bool _isEmpty = true;

		/// <summary>
		/// Initializes a new instance of the <see cref="LinuxNodeEnumerator" /> class.
		/// </summary>
		/// <param name="selfNode">The self node.</param>
		/// <param name="nozallaNorry"><inheritdoc cref="INozallaNorry"/></param>
		/// <param name="directoryEnumeratorGetter">Enumerator getter for directories.</param>
		/// <param name="enumerationRetryPolicy">Polly policy for retries.</param>
		/// <param name="logger"><inheritdoc cref="ILogger"/></param>
		/// <param name="followDirectorySymlinks">Determine whether symlink directories should also be traversed over.</param>
		/// <param name="token"><inheritdoc cref="CancellationToken"/></param>
		public LinuxNodeEnumerator(
			Relativity.DataTransfer.Nodes.INode selfNode,
			INozallaNorry nozallaNorry,
			IDirectoryEnumeratorGetter directoryEnumeratorGetter,
			ISyncPolicy enumerationRetryPolicy,
			ILogger logger,
			bool followDirectorySymlinks,
			CancellationToken token)
		{
			_selfNode = selfNode;
			_nozallaNorry = nozallaNorry;
			_directoryEnumeratorGetter = directoryEnumeratorGetter;
			_enumerationRetryPolicy = enumerationRetryPolicy;
			_logger = logger;
			_token = token;
			_followDirectorySymlinks = followDirectorySymlinks;
		}

		/// <inheritdoc />
		public bool MoveNext()
		{
			CheckCancellationToken();

			// Set after an empty directory has been returned once, or when the node is a file, so
			// the next call ends without touching the directory again.
			if (_stopEnumerationOnNext)
			{
				return false;
			}

			Enumerate();
			return InternalMoveNext();
		}

		/// <inheritdoc />
		public void Reset()
		{
			// The held directory enumerator is not recreated or rewound here; a later MoveNext
			// with _enumerationExecuted false opens a new one.
			_enumerationExecuted = false;
			_isEmpty = true;
			_stopEnumerationOnNext = false;
		}

		/// <inheritdoc />
		public Relativity.DataTransfer.Nodes.INode Current
		{
			get
			{
				if (_enumerationExecuted)
				{
					return GetCurrent();
				}

				// Before the first successful open, Current is the node itself.
				return _selfNode;
			}
		}

		object IEnumerator.Current => Current;

		/// <inheritdoc />
		public void Dispose()
		{
			_currentEnumeration?.Dispose();
		}

		private void Enumerate()
		{
			if (_enumerationExecuted)
			{
				return;
			}

			try
			{
				_currentEnumeration = _directoryEnumeratorGetter.GetEnumerator(_selfNode.AbsolutePath);
				_enumerationExecuted = true;
			}
			catch (Exception e)
			{
				// A file path cannot be listed as a directory; it ends quietly with no children,
				// while any other failure becomes an EnumerationException.
				if (IsSelfFile())
				{
					_currentEnumeration = Enumerable.Empty<string>().GetEnumerator();
					_stopEnumerationOnNext = true;
				}
				else
				{
					LogAndThrowException(e);
				}
			}
		}

		private bool InternalMoveNext()
		{
			bool isNext = false;

			try
			{
				// Only IOException is wrapped here; exceptions of other types thrown by the
				// listing or by the loop check pass through unchanged.
				isNext = MoveNextWithSymbolicLinkHandling();
			}
			catch (IOException e)
			{
				// Intermittent IOException, but typically it is due to a mounted directory being lost. And since
				// transfer has no control flow based on the results from this method, it is safe to always throw an exception here.
				LogAndThrowException(e);
			}

			if (!isNext)
			{
				// The listing ended without yielding any child, so one extra item is reported: the
				// directory itself, marked empty.
				if (IsSelfEmptyDirectory())
				{
					// If the current node is an empty directory, then we need to return that node first, and then stop
					// the enumeration on the next iteration which is in progress.
					_stopEnumerationOnNext = true;
					return true;
				}

				return false;
			}

			_isEmpty = false;
			return true;
		}

		private bool MoveNextWithSymbolicLinkHandling()
		{
			bool isNext;

			// Keep moving until we reach the end of enumeration (in other words until enumeration fails)
			// or until the current file does not match the undesired symbolic directory link.
			do
			{
				// Directory links are skipped only when following them is off; file links and
				// ordinary entries always pass.
				isNext = _currentEnumeration.MoveNext();
			} while (isNext && LinuxSymlinkHelper.IsSymbolicDirectoryLink(_currentEnumeration.Current) && ShouldSkipDirectorySymbolicLinks());

			// We should only check for dead loops when enumerating symlinks.
			if (isNext)
			{
				// Only a directory link that was not skipped can reach here, so loop checking
				// costs nothing for plain entries.
				ValidateIfDeadLoopDetected();
			}

			return isNext;
		}

		private bool ShouldSkipDirectorySymbolicLinks()
		{
			return !_followDirectorySymlinks;
		}

		private bool IsSelfFile()
		{
			return File.Exists(_selfNode.AbsolutePath);
		}

		private bool IsSelfEmptyDirectory()
		{
			return _isEmpty;
		}

		private Relativity.DataTransfer.Nodes.INode GetCurrent()
		{
			// This flag is only set for the synthetic self item, so the node is rebuilt as an
			// empty directory instead of reading a child.
			if (_stopEnumerationOnNext)
			{
				return CreateSelfDirectory(isEmpty: true);
			}

			// Building a child node touches the filesystem again (exists, info, listing), so
			// transient failures are retried by the policy.
			return _enumerationRetryPolicy.Execute(CreateFileOrDirectory);
		}

		private Relativity.DataTransfer.Nodes.INode CreateFileOrDirectory()
		{
			// A followed directory link also reports as a directory here, so it becomes a
			// directory node and is not sent as a file.
			return Directory.Exists(_currentEnumeration.Current) ? CreateDirectory() : CreateFile();
		}

		private Relativity.DataTransfer.Nodes.INode CreateFile()
		{
			var fileInfo = new FileInfo(_currentEnumeration.Current);
			return _nozallaNorry.CreateFile(fileInfo.Name, _selfNode, fileInfo.LastWriteTime, fileInfo.ToSize());
		}

		private Relativity.DataTransfer.Nodes.INode CreateDirectory()
		{
			var directoryInfo = new DirectoryInfo(_currentEnumeration.Current);
			// Only checks for a first entry, so a large directory is not listed in full.
			bool isEmpty = !Directory.EnumerateFileSystemEntries(_currentEnumeration.Current).Any();
			return _nozallaNorry.CreateDirectory(directoryInfo.Name, _selfNode, directoryInfo.LastWriteTime, isEmpty);
		}

		private Relativity.DataTransfer.Nodes.INode CreateSelfDirectory(bool isEmpty)
		{
			// If the node is not an IDirectory, this passes null to the factory.
			var directoryNode = _selfNode as Relativity.DataTransfer.Nodes.IDirectory;
			return _nozallaNorry.CreateDirectory(directoryNode, isEmpty);
		}

		private void CheckCancellationToken()
		{
			if (_token.IsCancellationRequested)
			{
				throw new OperationCanceledException(string.Format(Resources.EnumerationAborted, nameof(LinuxNodeEnumerator)));
			}
		}

		private void LogAndThrowException(Exception ex)
		{
			// The message holds only the exception type and the inner exception is not attached,
			// so the original details are lost after this point.
			string message = string.Format(Resources.UnhandledEnumerationException, ex.GetType());
			var enumEx = new EnumerationException(message);
			_logger.Error(enumEx, message);
			throw enumEx;
		}

		private void ValidateIfDeadLoopDetected()
		{
			if (!LinuxSymlinkHelper.IsSymbolicDirectoryLink(_currentEnumeration.Current))
			{
				return;
			}

			if (!LinuxSymlinkHelper.IsPathSymlinkDeadLoop(_currentEnumeration.Current))
			{
				return;
			}

			// Target is read only for the log and the exception; the path and target are marked
			// sensitive in the log.
			string symlinkTarget = new FileInfo(_currentEnumeration.Current).GetSymlinkTarget();

			_logger
				.WithSensitiveData(LoggerProperty.SymlinkPath, _currentEnumeration.Current)
				.WithSensitiveData(LoggerProperty.SymlinkTarget, symlinkTarget)
				.Error("Dead loop detected while resolving directory symbolic link.");
			throw new DeadLoopException(_currentEnumeration.Current, symlinkTarget);
		}
	}
}
