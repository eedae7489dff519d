using System;
using System.IO;

namespace IXVARO.SevenZipUtils.SevenZipLib
{
    /// <summary>
    /// Passed to ExtractBatchStart, where the handler supplies OutputStream (left null, the entry
    /// is skipped), and then to ExtractBatchComplete with the Result of the extraction. The
    /// archive does not close OutputStream.
    /// </summary>
    public class ExtractArgs : EventArgs
    {
        public Stream OutputStream { get; set; }
        public OperationResult Result { get; set; }
    }
}
