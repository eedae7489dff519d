/*
 * Result codes for a buffer operation: finished, destination too small, more input needed, or
 * invalid data.
 */
using System.Runtime.InteropServices;
namespace System.Buffers
{
    [ComVisible(true)]
    public enum OperationStatus
    {
        Done = 0,
        DestinationTooSmall = 1,
        NeedMoreData = 2,
        InvalidData = 3
    }
}
