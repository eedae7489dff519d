using Relativity.DataTransfer.Nodes;
using Relativity.DataTransfer.Nodes.PathConversion;
using Relativity.TransferApi.Core.Properties;
using Relativity.TransferApi.Interfaces.Exceptions;
using Relativity.TransferApi.Interfaces.Nodes;
using System;
using System.IO;
using Relativity.TransferApi.Core.Enumeration.Helpers;
using Relativity.TransferApi.Core.Utility;

namespace Relativity.TransferApi.Core.Nodes
{
	/// <summary>
	/// Responsible for creating <see cref="INode"/> instances.
	/// </summary>
	public sealed class NodeBuilder : INodeGenericBuilder, IPathProvider
	{
		private string _absolutePath;

		/// <summary>
		/// Retrieves a new instance of the builder.
		/// </summary>
		public static IPathProvider Instance => new NodeBuilder();

		/// <summary>
		/// Instances come only from Instance, and every read of Instance returns a new builder, so
		/// path state is never shared between callers.
		/// </summary>
		private NodeBuilder()
		{
		}

		/// <summary>
		/// Creates an <see cref="INode"/> instance of file or directory.
		/// </summary>
		/// <typeparam name="T">A type of a node which should be returned.</typeparam>
		/// <returns>Returns file or directory nodes.</returns>
		/// <exception cref="ArgumentException">Filesystem information object has unsupported type.</exception>
		/// <exception cref="PathDoesNotExistException">Node at supplied path does not exists.</exception>
		public T Create<T>() where T : class, INode
		{
			// File is checked before directory, so a T that is assignable to both gets a file
			// node.
			if (typeof(IFile).IsAssignableFrom(typeof(T)))
			{
				return CreateFileNode<T>();
			}

			if (typeof(IDirectory).IsAssignableFrom(typeof(T)))
			{
				return CreateDirectoryNode<T>();
			}

			throw new ArgumentException(Resources.UnsupportedNodeType);
		}

		/// <summary>
		/// Sets an absolute path of node.
		/// </summary>
		/// <param name="absolutePath">The absolute path.</param>
		/// <returns> The <see cref="INodeGenericBuilder"/> builder interface.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="absolutePath"/> is <see langword="null" />.</exception>
		/// <exception cref="ArgumentException"><paramref name="absolutePath"/> is whitepsace or empty string. OR <paramref name="absolutePath"/> is not absolute.</exception>
		/// <remarks>Files or/and directories at given <paramref name="absolutePath"/> must exist.</remarks>
		public INodeGenericBuilder WithAbsolutePath(string absolutePath)
		{
			ValidateInputPath(absolutePath);

			_absolutePath = absolutePath;

			return this;
		}

		private static void ValidateInputPath(string absolutePath)
		{
			Assertions.RequireNonNull(absolutePath, nameof(absolutePath));
			Assertions.RequireNotEmpty(absolutePath);
			ValidatePath(absolutePath);
		}

		private static void ValidatePath(string absolutePath)
		{
			// Only checks that the path parses as an absolute URI. It does not check that anything
			// exists there; the Create methods do that.
			bool isPathAbsolute = Uri.TryCreate(absolutePath, UriKind.Absolute, out _);
			if (isPathAbsolute)
			{
				return;
			}

			throw new ArgumentException(Resources.PathIsNotValid);
		}

		private T CreateFileNode<T>() where T : class, INode
		{
			// The parent is parsed from the path with an empty node context. The new node's own
			// name, time and size come from the file system.
			INode parent = GetParentNode<T>();
			FileInfo fileInfo = GetFileInfo(_absolutePath);
			if (fileInfo.Exists)
			{
				return new FileNode(fileInfo.Name,
					parent,
					fileInfo.LastWriteTime,
					fileInfo.Length) as T;
			}

			throw new PathDoesNotExistException(string.Format(Resources.PathDoesNotExistError, _absolutePath));
		}

		private T CreateDirectoryNode<T>() where T : class, INode
		{
			INode parent = GetParentNode<T>();
			DirectoryInfo directoryInfo = GetDirectoryInfo(_absolutePath);
			if (directoryInfo.Exists)
			{
				// A directory directly under the root is a drive or share. It is re-parsed with
				// the parent's context so that a drive node comes back instead of a plain
				// directory.
				if (parent is IRoot)
				{
					string driveName = GetDriveName(directoryInfo);
					return NodeParser.Node()
						.WithContext(parent.Context)
						.WithPath(driveName)
						.Parse<T>();
				}

				return new DirectoryNode(GetDirectoryNodeName(directoryInfo), parent, directoryInfo.LastWriteTime) as T;
			}

			throw new PathDoesNotExistException(string.Format(Resources.PathDoesNotExistError, _absolutePath));
		}

		private static string GetDirectoryNodeName(FileSystemInfo directoryInfo)
		{
			// A root such as a drive or share can give an empty or rooted Name. In that case the
			// top-level location name is taken from the full path.
			bool nameIsEmpty = string.IsNullOrEmpty(directoryInfo.Name);
			bool nameIsNotRooted = !Path.IsPathRooted(directoryInfo.Name);
			if (!nameIsEmpty && nameIsNotRooted)
			{
				return directoryInfo.Name;
			}

			string fullPath = nameIsEmpty ? directoryInfo.FullName : directoryInfo.Name;
			return UncPath.ExtractTopLevelLocationName(fullPath);
		}

		private static string GetDriveName(DirectoryInfo directoryInfo)
		{
			string driveName = directoryInfo.Name;
			if (string.IsNullOrEmpty(driveName))
			{
				return directoryInfo.FullName;
			}

			return driveName;
		}

		private static FileInfo GetFileInfo(string absolutePath)
		{
			// Converted to long-path form before FileInfo, so paths past the legacy length limit
			// can still be probed.
			var longAbsolutePath = LongPathHelper.ToLongPath(absolutePath);
			return new FileInfo(longAbsolutePath);
		}

		private static DirectoryInfo GetDirectoryInfo(string absolutePath)
		{
			var longAbsolutePath = LongPathHelper.ToLongPath(absolutePath);
			return new DirectoryInfo(longAbsolutePath);
		}

		private INode GetParentNode<T>() where T : class, INode
		{
			return NodeParser.Node()
				.WithContext(NullNodeContext.Instance)
				.WithPath(_absolutePath)
				.Parse<T>()
				.Parent;
		}
	}
}
