/*
 * Holds the list of tree nodes that DAGetTree returns for a document.
 */
using System.Collections.Generic;

namespace OILink.API
{
    public interface IGetTreeResponse
    {
        List<ITreeNode> Nodes { get; set; }
    }
}
