using System.Collections.Generic;

namespace VELMELIA.GenUtils.Resources
{
    /// <summary>
    /// A set of resources, narrowed with the filters in <see cref="Resources"/>.
    /// </summary>
    public interface IResourceSelector : IEnumerable<IResourceDescriptor>
    {
    }
}
