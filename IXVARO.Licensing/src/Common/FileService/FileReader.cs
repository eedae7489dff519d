using System.IO;

namespace IXVARO.Licensing.Common.FileService
{
    internal class FileReader : IFileReader
    {
        public string ReadAllText(string path)
        {
            // Throws when the file is missing, and detects the encoding from any byte order mark.
            return File.ReadAllText(path);
        }
    }
}
