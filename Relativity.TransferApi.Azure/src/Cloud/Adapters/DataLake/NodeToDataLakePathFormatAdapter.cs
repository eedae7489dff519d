using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters.DataLake;

namespace Relativity.TransferApi.Azure.Cloud.Adapters.DataLake
{
    /// <summary>
    /// Adapts local path format to data lake format
    /// </summary>
    /// <remarks>Replaces multiple separators with a single one</remarks>
    internal class NodeToDataLakePathFormatAdapter : INodeToPathFormatAdapter
    {
        private const char _SEPARATOR_TO_REPLACE = '\\';

        /// <summary>
        /// Adapts a node to a data lake path.
        /// </summary>
        /// <param name="node">node we want to format to data lake path</param>
        /// <returns>formatted path - ready to be a relative path in blob or a path with directory in datalake</returns>
        /// <remarks>It only replaces separators and trims the first separator off</remarks>
        public string Adapt(INode node)
        {
            // For example "\a\b" becomes "a/b": each backslash becomes the storage separator and
            // leading separators are removed.
            return Adapt(node.AbsolutePath);
        }

        /// <inheritdoc />
        public string Adapt(string path)
        {
            return path.Replace(_SEPARATOR_TO_REPLACE, AzureConstants.PathSeparator).TrimStart(AzureConstants.PathSeparator);
        }
    }
}
