/*
 * Describes a file by its name relative to a base directory, and opens or reads it from disk on
 * each GetContentStream or GetString call. ShortName drops the folders and extension, e.g.
 * "img\logo.png" gives "logo".
 */
using System.IO;

namespace VELMELIA.GenUtils.Resources
{
    public class ContentFileDescriptor : IResourceDescriptor
    {
        public ContentFileDescriptor(string name, string baseDirectory)
        {
            Name = name;
            BaseDirectory = baseDirectory;
        }

        public string BaseDirectory { get; }
        public string FullPath => Path.Combine(BaseDirectory, Name);
        public string Name { get; }
        public char PathDelimiter => Path.DirectorySeparatorChar;
        public string ShortName => Path.GetFileNameWithoutExtension(Name);

        public Stream GetContentStream() => File.OpenRead(FullPath);

        public string GetString() => File.ReadAllText(FullPath);
    }
}
