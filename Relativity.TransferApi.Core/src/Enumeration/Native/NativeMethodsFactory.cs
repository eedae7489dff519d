/*
 * Hands out a new NativeMethodsImpl on every call, sharing no state between callers.
 */
using Relativity.TransferApi.Core.Interfaces.Enumeration.Native;

namespace Relativity.TransferApi.Core.Enumeration.Native
{
	internal static class NativeMethodsFactory
    {
        public static INativeMethods Create()
        {
            return new NativeMethodsImpl();
        }
    }
}
