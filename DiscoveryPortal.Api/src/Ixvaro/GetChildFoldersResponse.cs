using System.Collections.Generic;

namespace DiscoveryPortal.Api.Ixvaro;

/// <summary>
/// Holds only the children of the requested folder, not the folder itself.
/// </summary>
internal sealed class GetChildFoldersResponse
{
    /// <summary>
    /// Gets the child virtual folders of the <see cref="IxvaroVirtualFolder"/> provided when the
    /// endpoint was called.
    /// </summary>
    public IEnumerable<IxvaroVirtualFolder> Children { get; internal set; }
}
