using System;
using System.Runtime.Serialization;
using Relativity.TransferApi.Interfaces.Properties;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	/// <inheritdoc cref="FailureCategory.Disk"/>
	[Serializable]
	public class DeadLoopException : EnumerationException
	{
		/// <summary>
		/// A symlink target, within which the loop was found
		/// </summary>
		public string SymlinkTarget { get; }

		/// <summary>
		/// A symlink path, which was being processed when the loop was found
		/// </summary>
		public string SymlinkPath { get; }

		/// <inheritdoc />
		public DeadLoopException(string symlinkPath, string symlinkTarget) : base(Resources.DirectorySymlinkDeadLoopDetected)
		{
			// Only this constructor sets the symlink properties. Every other constructor leaves
			// SymlinkPath and SymlinkTarget null, so readers must handle null.
			SymlinkPath = symlinkPath;
			SymlinkTarget = symlinkTarget;
		}

		/// <inheritdoc />
		public DeadLoopException() : base(Resources.DirectorySymlinkDeadLoopDetected)
		{
		}

		/// <inheritdoc />
		public DeadLoopException(string message) : base(message)
		{
		}

		/// <inheritdoc />
		public DeadLoopException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <inheritdoc />
		protected DeadLoopException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
