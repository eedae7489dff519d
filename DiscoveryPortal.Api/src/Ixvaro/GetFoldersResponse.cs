using System.Collections.Generic;

namespace DiscoveryPortal.Api.Ixvaro;

/// <summary>
/// Unlike the child-folder response, this also returns the requested folder next to its children.
/// </summary>
internal sealed class GetFoldersResponse
{
    /// <summary>
    /// Gets the child virtual folders of the <see cref="Folder"/> provided when the
    /// endpoint was called.
    /// </summary>
    public IEnumerable<IxvaroVirtualFolder> Children { get; internal set; }

    /// <summary>
    /// Gets the folder provided when the endpoint was called.
    /// </summary>
    public IxvaroVirtualFolder Folder { get; set; }
}
