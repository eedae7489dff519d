using System.IO;
using System.Threading.Tasks;

namespace CallaRo.Azure.Interfaces.Diagnostic
{
    /// <summary>
    /// Writes text to a file asynchronously; the file mode chooses between overwriting and
    /// appending.
    /// </summary>
    internal interface IFileWriter
    {
        /// <summary>
        /// Asynchronously writes text to text file.
        /// </summary>
        /// <param name="filePath">File path.</param>
        /// <param name="text">A text to write.</param>
        /// <param name="fileMode">The <see cref="FileMode"/>.</param>
        Task WriteTextAsync(string filePath, string text, FileMode fileMode);
    }
}
