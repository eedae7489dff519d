using System.IO;

namespace VELMELIA.GenUtils.Resources
{
    /// <summary>
    /// A named resource (embedded in an assembly or a file on disk) and its content.
    /// </summary>
    public interface IResourceDescriptor
    {
        string FullPath { get; }

        string Name { get; }

        char PathDelimiter { get; }

        string ShortName { get; }

        Stream GetContentStream();

        string GetString();
    }
}
