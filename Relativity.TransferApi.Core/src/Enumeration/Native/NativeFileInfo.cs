/*
 * Exposes a file size read from a Windows find-data record by joining its high and low size words.
 */
using Relativity.TransferApi.Core.Interfaces.Enumeration.Native;

namespace Relativity.TransferApi.Core.Enumeration.Native
{
	internal class NativeFileInfo : INativeFileInfo
    {
        private readonly NativeFindData _nativeFindData;
        
        public NativeFileInfo(NativeFindData nativeFindData)
        {
            this._nativeFindData = nativeFindData;
        }

        public long FileSize => NativeMethodHelper.ToSize(_nativeFindData);
    }
}
