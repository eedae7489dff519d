/*
 * Pairs a file size with a Win32 error code; code 0 marks success, and failures carry size 0.
 */
namespace Relativity.TransferApi.Core.Enumeration.Native
{
	internal sealed class NativeGetFileSizeResult
    {
        public long FileSize { get; }
        public int StatusCode { get; }

        public NativeGetFileSizeResult(long fileSize, int statusCode = 0)
        {
            FileSize = fileSize;
            StatusCode = statusCode;
        }
    }
}
