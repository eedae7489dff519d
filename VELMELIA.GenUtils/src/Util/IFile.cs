using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace VELMELIA.GenUtils.Util
{
    /// <summary>
    /// File access that callers can substitute; FileImpl forwards to System.IO.
    /// </summary>
    public interface IFile
    {
        bool Create(string path);

        void Delete(string path);

        bool Exists(string path);

        FileAttributes GetAttributes(string path);

        void Move(string sourcePath, string destPath);

        IEnumerable<string> ReadAllLines(string path);

        Task<IEnumerable<string>> ReadAllLinesAsync(string path);

        string ReadAllText(string path);

        Task<string> ReadAllTextAsync(string path);

        void WriteAllLines(string path, IEnumerable<string> contents);

        Task WriteAllLinesAsync(string path, IEnumerable<string> contents);

        void WriteAllText(string path, string contents);

        Task WriteAllTextAsync(string path, string contents);
    }
}
