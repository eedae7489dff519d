/*
 * Converts the program's path objects into the transfer library's file and directory nodes. When
 * checkExistance is set, the node is created through NodeBuilder from the absolute path; otherwise
 * the path is only parsed against a null node context. Both routes go through one wrapper that
 * logs the path as sensitive data and rethrows any failure as InvalidPathException.
 */
using System;
using Relativity.DataTransfer.Nodes;
using Relativity.DataTransfer.Nodes.PathConversion;
using CallaRo.Azure.Interfaces;
using CallaRo.Core.Logging;
using CallaRo.Interfaces.Exceptions;
using CallaRo.Interfaces.Paths;
using Relativity.TransferApi.Core.Nodes;
using Serilog;

namespace CallaRo.Azure.Utility
{
    internal class PathToNodeConverter : IPathToNodeConverter
    {
        private readonly ILogger _logger;

        public PathToNodeConverter(ILogger logger)
        {
            _logger = logger;
        }

        public IFile ToFileNode(PathBase filePath, bool checkExistance)
        {
            if (checkExistance)
            {
                return WithExceptionHandling(filePath, x => NodeBuilder.Instance.WithAbsolutePath(x.Path).Create<IFile>());
            }

            return WithExceptionHandling(filePath, x => NodeParser.Node().WithContext(NullNodeContext.Instance).WithPath(x.Path).Parse<IFile>());
        }

        public IDirectory ToDirectoryNode(PathBase directoryPath, bool checkExistance)
        {
            if (checkExistance)
            {
                return WithExceptionHandling(directoryPath, x => NodeBuilder.Instance.WithAbsolutePath(x.Path).Create<IDirectory>());
            }

            return WithExceptionHandling(directoryPath, x => NodeParser.Node().WithContext(NullNodeContext.Instance).WithPath(x.Path).Parse<IDirectory>());
        }

        private T WithExceptionHandling<T>(PathBase path, Func<PathBase, T> convertFunc)
            where T : INode
        {
            try
            {
                // Every exception type is caught here, so callers only ever see
                // InvalidPathException, with the original exception kept as its inner exception.
                return convertFunc(path);
            }
            catch (Exception ex)
            {
                _logger.WithSensitiveData(LoggerProperty.Path, path.ToString()).Error(ex, "Conversion from PathBase to INode has failed.");
                throw new CallaRo.Interfaces.Exceptions.InvalidPathException("Conversion to TAPI type has failed. See inner exception for more details.", ex);
            }
        }
    }
}
