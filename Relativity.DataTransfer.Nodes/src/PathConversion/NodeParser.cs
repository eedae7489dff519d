/*
 * Builds node chains from path strings through a fluent sequence. Node() picks the Windows or
 * Linux validator and adjuster, WithContext stores the context, WithPath validates and adjusts the
 * path, and Parse<T> dispatches on the requested type. The instance fields _path and _context hold
 * the state between these calls and must be set before parsing. Each parse resolves a drive and
 * splits the rest of the path at the separator with CutOffBy, creating a DirectoryNode for each
 * segment and, for files, a FileNode for the last one. Created nodes get DateTime.Now as their
 * modification time, and files get size -1.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Relativity.DataTransfer.Nodes.Internal;
using Relativity.DataTransfer.Nodes.Internal.Helpers;
using Relativity.DataTransfer.Nodes.Internal.Utilities;

namespace Relativity.DataTransfer.Nodes.PathConversion
{
    /// <inheritdoc />
    /// <summary>
    /// Class responsible for parsing path to node.
    /// </summary>
    public class NodeParser : INodeBuilder, INodeParser, IPathHolder, IContextHolder
    {
        private readonly IPathCharactersValidator _pathCharactersValidator;
        private readonly IPathAdjuster _pathAdjuster;

        private string _path;
        private INodeContext _context;
        /// <summary>
        /// Maps the exact requested type to its parse function. Both interfaces and concrete node
        /// types are listed.
        /// </summary>
        private readonly Dictionary<Type, Func<INode>> _parserActions;

        internal NodeParser(IPathCharactersValidator pathCharactersValidator, IPathAdjuster pathAdjuster)
        {
            _pathCharactersValidator = pathCharactersValidator;
            _pathAdjuster = pathAdjuster;

            _parserActions = new Dictionary<Type, Func<INode>>()
            {
                { typeof(IDrive), ParseDrive },
                { typeof(IDirectory), ParseDirectory },
                { typeof(DirectoryNode), ParseDirectory },
                { typeof(IFile), ParseFile },
                { typeof(FileNode), ParseFile }
            };
            // Drive types are registered per platform, so for example Parse<LinuxDrive> on Windows
            // throws InvalidOperationException.
            if (FileSystemType.IsWindowsBased)
            {
                _parserActions.Add(typeof(UncDrive), ParseDrive);
                _parserActions.Add(typeof(LocalDrive), ParseDrive);
                _parserActions.Add(typeof(RemoteDrive), ParseDrive);
            }
            else
            {
                _parserActions.Add(typeof(LinuxDrive), ParseDrive);
            }
        }

        /// <summary>
        /// Entry point of the fluent chain; on Windows the adjuster receives a
        /// CanonicalFormConverterFactory.
        /// </summary>
        public static INodeBuilder Node()
        {
            var node = FileSystemType.IsWindowsBased ?
                new NodeParser(new WindowsPathCharactersValidator(), new WindowsPathAdjuster(new CanonicalFormConverterFactory())) :
                new NodeParser(new LinuxPathCharactersValidator(), new LinuxPathAdjuster());

            return node;
        }

        /// <inheritdoc />
        /// <exception cref="ArgumentNullException" />
        public IPathHolder WithContext(INodeContext context)
        {
            _context = context ?? throw new ArgumentNullException();
            return this;
        }

        /// <inheritdoc />
        public INodeParser WithPath(string path)
        {
            // Validation runs on the raw path before adjustment; if the validator throws, _path
            // keeps its previous value.
            _pathCharactersValidator.Validate(path);
            _path = _pathAdjuster.Adjust(path);
            return this;
        }

        /// <summary>
        /// Parse path to specified type with generic T.
        /// </summary>
        /// <typeparam name="T">Type to which path will be parsed. Possible values: IFile, IDirectory, IDrive.</typeparam>
        /// <returns>Parsed path with required <see cref="INodeContext"/></returns>
        /// <exception cref="InvalidOperationException">Throws when there is no parse action for type <typeparamref name="T"/>. </exception>
        public T Parse<T>() where T : INode
        {
            // The lookup uses the exact type, so Parse<IDrive> is supported while Parse<INode>
            // throws.
            if (!_parserActions.ContainsKey(typeof(T)))
            {
                throw new InvalidOperationException($"Type {typeof(T)} is not supported.");
            }

            // ParseDrive and ParseDirectory return interface types, so requesting a concrete type
            // such as LocalDrive throws InvalidCastException when the resolver returns a different
            // drive class.
            return (T)_parserActions[typeof(T)].Invoke();
        }

        /// <summary>
        /// Try to parse path to specified type with generic T.
        /// </summary>
        /// <typeparam name="T">Type to which path will be parsed. Possible values: IFile, IDirectory, IDrive.</typeparam>
        /// <param name="node">Parsed <typeparamref name="T"/> object.</param>
        /// <returns>True or false whether parse succeeded or failed.</returns>
        public bool TryParse<T>(out T node) where T : INode
        {
            // Any exception from parsing, including a missing context or path, results in false
            // with node left at its default.
            node = default(T);
            try
            {
                node = Parse<T>();
                return true;
            }
            catch
            {
                return false;
            }
        }

        private IDrive ParseDrive()
        {
            return ResolveDriveNode(new StringBuilder(_path));
        }

        private IDrive ResolveDriveNode(StringBuilder stringBuilder)
        {
            // The Linux resolver takes no arguments, so the Linux drive does not depend on the
            // path or the context.
            return FileSystemType.IsWindowsBased ? WindowsDriveNodeResolver.Resolve(_path, _context, stringBuilder) : LinuxDriveNodeResolver.Resolve();
        }

        private IDirectory ParseDirectory()
        {
            var pathBuilder = new StringBuilder(_path);
            return FileSystemType.IsWindowsBased ? ParseDirectoryWindows(pathBuilder) : ParseDirectoryLinux(pathBuilder);
        }

        private IDirectory ParseDirectoryWindows(StringBuilder pathBuilder)
        {
            var driveNode = WindowsDriveNodeResolver.Resolve(_path, _context, pathBuilder);
            var node = CreateNodesForPath(pathBuilder, driveNode);

            return node;
        }

        private IDirectory ParseDirectoryLinux(StringBuilder pathBuilder)
        {
            var driveNode = LinuxDriveNodeResolver.Resolve();
            // The path "/" is the drive itself, so it is returned without creating any
            // directories.
            if (_path.Equals(PathConstants.UnixDirectorySeparator))
            {
                return driveNode;
            }
            var node = CreateNodesForPath(pathBuilder, driveNode);

            return node;
        }

        /// <summary>
        /// Each remaining segment becomes a DirectoryNode below the previous node; with "a" and "b"
        /// remaining the chain is drive, a, b, and b is returned. When nothing remains, the drive
        /// itself is returned.
        /// </summary>
        private static IDirectory CreateNodesForPath(StringBuilder pathBuilder, IDrive driveNode)
        {
            INode lastNode = driveNode;
            IDirectory result = null;
            while (pathBuilder.Length > 0)
            {
                string nodeName = pathBuilder.CutOffBy(PathConstants.DirectorySeparatorAsChar);
                result = new DirectoryNode(nodeName, lastNode, DateTime.Now);
                lastNode = result;
            }

            return result ?? driveNode;
        }

        public IFile ParseFile()
        {
            IFile result = null;

            var builder = new StringBuilder(_path);
            INode lastNode = ResolveDriveNode(builder);
            // A path equal to the drive's own path has no file segment, so it is rejected with
            // InvalidPathException.
            if (_path.Equals(lastNode.AbsolutePath))
            {
                throw new InvalidPathException("Provided path is a drive (" + _path + ")");
            }

            while (result == null)
            {
                string nodeName = builder.CutOffBy(PathConstants.DirectorySeparatorAsChar);

                // A non-empty builder means more segments follow, so this segment is a directory;
                // the final segment becomes the file. With "docs" and "a.txt" remaining, "docs"
                // becomes a DirectoryNode and "a.txt" becomes the FileNode.
                if (builder.Length > 0)
                {
                    lastNode = new DirectoryNode(nodeName, lastNode, DateTime.Now);
                }
                else
                {
                    result = new FileNode(nodeName, lastNode, DateTime.Now, -1);
                }
            }

            return result;
        }
    }
}
