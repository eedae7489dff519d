/*
 * Supplies a new, empty find-data record for each native file lookup to fill.
 */
using Relativity.TransferApi.Core.Interfaces.Enumeration.Native;

namespace Relativity.TransferApi.Core.Enumeration.Native
{
	internal class NativeFindDataFactory : INativeFindDataFactory
    {
        public NativeFindData GetNativeFindData()
        {
            return new NativeFindData();
        }
    }
}
