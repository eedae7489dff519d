/*
 * Contract for pinning memory at an element index, then unpinning it.
 */
using System.Runtime.InteropServices;
namespace System.Buffers
{
    [ComVisible(true)]
    public interface IPinnable
    {
        MemoryHandle Pin(int elementIndex);
        void Unpin();
    }
}
