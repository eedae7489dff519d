using System.Collections.Generic;

namespace IXVARO.Analytics.Common.ResourceManagement
{
    /// <summary>
    /// A set of resources that can be enumerated and narrowed with the filters in <see cref="Resources"/>.
    /// </summary>
    public interface IResourceSelector : IEnumerable<IResourceDescriptor>
    {
    }
}
