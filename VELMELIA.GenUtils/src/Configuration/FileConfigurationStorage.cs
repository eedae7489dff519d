using System.IO;

namespace VELMELIA.GenUtils.Configuration
{
    /// <summary>
    /// Keeps a settings document in one file; Write creates the file's folder when missing.
    /// </summary>
    public class FileConfigurationStorage : IConfigurationStorage
    {
        public FileConfigurationStorage(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }

        public string Read() => File.Exists(FilePath) ? File.ReadAllText(FilePath) : null;

        public void Write(string content)
        {
            var directory = Path.GetDirectoryName(FilePath);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            File.WriteAllText(FilePath, content);
        }
    }
}
