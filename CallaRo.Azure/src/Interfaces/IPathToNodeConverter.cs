/*
 * Converts path values into file or directory node objects. In both methods the checkExistance
 * flag defaults to true.
 */
using Relativity.DataTransfer.Nodes;
using CallaRo.Interfaces.Paths;

namespace CallaRo.Azure.Interfaces
{
    internal interface IPathToNodeConverter
    {
        IFile ToFileNode(PathBase filePath, bool checkExistance = true);

        IDirectory ToDirectoryNode(PathBase directoryPath, bool checkExistance = true);
    }
}
