/*
 * Contract for an owner of a Memory<T> block whose lifetime ends with Dispose.
 */
using System;
using System.Runtime.InteropServices;
namespace System.Buffers
{
    [ComVisible(true)]
    public interface IMemoryOwner<T> : IDisposable
    {
        Memory<T> Memory { get; }
    }
}
