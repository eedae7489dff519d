using System;
using System.Runtime.InteropServices;

#pragma warning disable 1574

namespace IxvaroOcrServer.Interfaces
{
    /// <summary>
    /// Callback contract exposed through IDispatch only, so clients bind by name at run time and
    /// the Guid must stay fixed for existing callers.
    /// </summary>
    [ComVisible(true)]
    [Guid("2F2ADD99-EC5B-40E3-B2BD-F7CEDFD483B3")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IOCRClient
    {
        void PageStart(int PageNbr);
        void PageFinish(int PageNbr, int ErrCode = 0, string ErrMessage = "");
        /// <summary>
        /// The Cancel flag travels alongside the percentage in the same progress call; a client sets
        /// it to ask the engine to stop.
        /// </summary>
        void OcrProgress(int PctComplete, ref bool Cancel);

        void SaveStart();

        void DocFinish(int ErrCode = 0, string ErrMessage = "");
    }
}
