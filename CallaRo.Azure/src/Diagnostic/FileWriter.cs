/*
 * Writes a whole string to one file asynchronously; the file mode passed in decides whether the
 * file is created, replaced or appended to.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading.Tasks;
using CallaRo.Azure.Interfaces.Diagnostic;

namespace CallaRo.Azure.Diagnostic
{
    [ExcludeFromCodeCoverage]
    internal class FileWriter : IFileWriter
    {
        public async Task WriteTextAsync(string filePath, string text, FileMode fileMode)
        {
            // FileShare.None makes other opens of the same file fail while this write is running.
            using (var sourceStream = new FileStream(
                filePath,
                fileMode,
                FileAccess.Write,
                FileShare.None))
            {
                using (var sw = new StreamWriter(sourceStream))
                {
                    await sw.WriteAsync(text).ConfigureAwait(false);
                }
            }
        }
    }
}
