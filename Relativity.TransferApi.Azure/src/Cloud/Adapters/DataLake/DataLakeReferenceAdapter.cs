/*
 * Builds the full path of a node for empty-directory transfers. It joins an optional storage
 * prefix, the formatted destination root, optionally the source root's name, and the node's path
 * relative to the source root, using the separator from PathFormatOptions. The path formatter and
 * relative-path finder are injected, so the same joining logic produces either local or Data Lake
 * paths depending on what the factories pass in. Separators are added only between non-empty
 * parts, and trailing separators are trimmed at the end.
 */
using System.Text;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters.DataLake;
using Relativity.TransferApi.Core.Interfaces.Nodes;

namespace Relativity.TransferApi.Azure.Cloud.Adapters.DataLake
{
    /// <summary>
    /// Format options
    /// </summary>
    /// <remarks>The names are inverted sure. However: 
    /// source can be a folder, destination too. 
    /// Sometimes we want to include the folder name (upload) 
    /// and other times we want to start directly where user wanted (download)
    /// </remarks>
    internal class PathFormatOptions
    {
        public PathFormatOptions(bool includeTopLevelDirectory, char separator)
        {
            IncludeTopLevelDirectory = includeTopLevelDirectory;
            Separator = separator;
        }

        /// <summary>
        /// When true, the source root's own name becomes a segment under the destination. When
        /// false, the node's relative path goes directly under the destination root.
        /// </summary>
        public bool IncludeTopLevelDirectory { get; }
        /// <summary>
        /// This one character both joins segments and is trimmed from the storage names and from
        /// the final result.
        /// </summary>
        public char Separator { get; }
    }

    internal class DataLakeReferenceAdapter : IDataLakeReferenceAdapter
    {
        private readonly INodeToPathFormatAdapter _nodeToPathFormatAdapter;
        private readonly IRelativePathFinder _relativePathFinder;

        public DataLakeReferenceAdapter(INodeToPathFormatAdapter nodeToPathFormatAdapter, IRelativePathFinder relativePathFinder)
        {
            _nodeToPathFormatAdapter = nodeToPathFormatAdapter;
            _relativePathFinder = relativePathFinder;
        }

	    /// <inheritdoc />
        public string GetAbsolutePath(INode currentNode, INode sourceRoot, INode destinationRoot, PathFormatOptions pathFormatOptions)
        {
            // The returned value already begins with the formatted destination root. For example,
            // a destination root of 'dest', a source root named 'docs' and a relative path of
            // 'sub/file' with the top level included give 'dest/docs/sub/file'.
            string relativePath = GetRelativePath(currentNode, sourceRoot, destinationRoot, pathFormatOptions);
            var sb = new StringBuilder();
            
            if (IsCloudPath(destinationRoot))
            {
                //Because local files does not need container name but fileshare name (which is container name)
                AppendStoragePath(destinationRoot, pathFormatOptions, sb);
            }

            AppendRelativePath(relativePath, pathFormatOptions, sb);

            // This trims only the end. For example, 'dest/docs/' for the source root itself, whose
            // relative path is empty, becomes 'dest/docs'.
            return sb.ToString().TrimEnd(pathFormatOptions.Separator);
        }

        private static void AppendRelativePath(string relativePath, PathFormatOptions pathFormatOptions, StringBuilder sb)
        {
            // An empty relative path adds nothing, so no separator is left dangling.
            if (string.IsNullOrEmpty(relativePath))
            {
                return;
            }

            AppendSeparatorIfNeeded(sb, pathFormatOptions.Separator);
            sb.Append(relativePath);
        }

        /// <summary>
        /// FilesharePath and FileshareName have separators stripped from both ends. For example,
        /// '/path/' and 'share/' with '/' give 'path/share', and the relative path follows after
        /// one separator. Both must be non-null, because Trim is called on them.
        /// </summary>
        private static void AppendStoragePath(INode destinationRoot, PathFormatOptions pathFormatOptions, StringBuilder sb)
        {
            sb.Append(Trim(destinationRoot.Context.FilesharePath, pathFormatOptions.Separator));
            AppendSeparatorIfNeeded(sb, pathFormatOptions.Separator);
            sb.Append(Trim(destinationRoot.Context.FileshareName, pathFormatOptions.Separator));
        }

        private static bool IsCloudPath(INode node)
        {
            // A null or empty FilesharePath marks a local destination, which gets no storage
            // prefix.
            return !string.IsNullOrEmpty(node.Context.FilesharePath);
        }

        private string GetRelativePath(INode currentNode, INode sourceRoot, INode destinationRoot,
            PathFormatOptions pathFormatOptions)
        {
            // The destination root is formatted by the injected adapter, so its separators follow
            // that adapter's convention.
            var destinationRootAbsolutePath = _nodeToPathFormatAdapter.Adapt(destinationRoot);
            var relativePath = _relativePathFinder.GetRelativePath(sourceRoot, currentNode);
            if (!pathFormatOptions.IncludeTopLevelDirectory)
            {
                // With the top level excluded, the example 'dest' and 'sub/file' gives
                // 'dest/sub/file', and an empty relative path gives just 'dest'.
                return GetRelativePathWithoutTopLevelSourceSegment(destinationRootAbsolutePath, relativePath, pathFormatOptions);
            }
            return GetRelativePathWithTopLevelSourceSegment(sourceRoot, destinationRootAbsolutePath, relativePath, pathFormatOptions);
        }

        private static string GetRelativePathWithoutTopLevelSourceSegment(string destinationRootAbsolutePath, string relativePath,
            PathFormatOptions pathFormatOptions)
        {
            var sb = new StringBuilder();
            sb.Append(destinationRootAbsolutePath);
            if (string.IsNullOrEmpty(relativePath))
            {
                return sb.ToString();
            }
            AppendSeparatorIfNeeded(sb, pathFormatOptions.Separator);
            sb.Append(relativePath);
            return sb.ToString();
        }
        
        private static string GetRelativePathWithTopLevelSourceSegment(INode sourceRoot, string destinationRootAbsolutePath, string relativePath,  PathFormatOptions pathFormatOptions)
        {
            var sb = new StringBuilder();
            // When the source root is a drive, its name is never added, so only the destination
            // and the relative path are joined.
            if (sourceRoot.IsDrive())
            {
                if (!string.IsNullOrEmpty(destinationRootAbsolutePath))
                {
                    sb.Append(destinationRootAbsolutePath);
                    AppendSeparatorIfNeeded(sb, pathFormatOptions.Separator);
                }
                sb.Append(relativePath);
                return sb.ToString();
            }
            if (!string.IsNullOrEmpty(destinationRootAbsolutePath))
            {
                sb.Append(destinationRootAbsolutePath);
                AppendSeparatorIfNeeded(sb, pathFormatOptions.Separator);
            }
            // A null or empty root name is skipped, so no empty segment or doubled separator
            // appears.
            if (!string.IsNullOrEmpty(sourceRoot.Name))
            {
                sb.Append(sourceRoot.Name);
                AppendSeparatorIfNeeded(sb, pathFormatOptions.Separator);
            }
            sb.Append(relativePath);
            return sb.ToString();
        }

        private static void AppendSeparatorIfNeeded(StringBuilder sb, char separator)
        {
            // Nothing is added to an empty builder, so no leading separator comes from here. A
            // separator already at the end is not doubled.
            if (sb.Length > 0 && sb[sb.Length - 1] != separator)
            {
                sb.Append(separator);
            }
        }

        private static string Trim(string path, char separator)
        {
            return path.Trim(separator);
        }
    }
}
