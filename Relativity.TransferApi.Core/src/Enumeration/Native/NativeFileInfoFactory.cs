/*
 * Creates a NativeFileInfo around a find-data record, so callers read its size through an
 * interface.
 */
using Relativity.TransferApi.Core.Interfaces.Enumeration.Native;

namespace Relativity.TransferApi.Core.Enumeration.Native
{
	internal class NativeFileInfoFactory : INativeFileInfoFactory
    {
        public INativeFileInfo GetNativeFileInfo(NativeFindData nativeFindData)
        {
            return new NativeFileInfo(nativeFindData);
        }
    }
}
