// Part of the stand-in for Chilkat.Crypt2 (Chilkat's .NET Framework library, not served by any
// registry): Dispose, which the engine's EDL compatibility process (016) calls when it is done
// decrypting. The stand-in holds nothing to release.
using System;

namespace Chilkat
{
    public partial class Crypt2 : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
