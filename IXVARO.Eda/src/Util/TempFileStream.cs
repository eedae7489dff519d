using System.IO;

namespace IXVARO.Eda.Util
{
    /// <summary>
    /// A read/write stream over a new temporary file that is deleted when the stream is closed.
    /// </summary>
    public class TempFileStream : FileStream
    {
        public TempFileStream()
            : base(Path.GetTempFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose)
        {
        }
    }
}
